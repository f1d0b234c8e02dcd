/*
 * Registers itself with QuickMessage on Awake and shows messages through a UIViewController
 * transition. It hides them showTime seconds later, measured in unscaled time so the timer is
 * unaffected by Time.timeScale.
 */
using UnityEngine.UI;
using UnityEngine;
using Lobby;

public class UIQuickMesseage : MonoBehaviour {

	[Header("メッセージText参照")]
	[SerializeField]
	private Text textMesseage;

	[Header("QuickMesseageダイアログUIViewController参照")]
	public UIViewController quickMsgVC;

	private float _hideTargetTime;
	private bool _msgShow;

	[Header("表示時間")]
	[SerializeField]
	private float showTime = 2f;

	// QuickMessageにこのインスタンスを登録
	void Awake(){
		QuickMessage.SetUIQuickMsg(this);
	}

	void Update(){
		if(_msgShow){
			if(_hideTargetTime < Time.unscaledTime){
				quickMsgVC.TransStart(false);
				_msgShow = false;
			}
		}
	}

	/// <summary>
	/// A new message replaces the text and restarts the timer, so the latest message always gets
	/// the full showTime.
	/// </summary>
	public void ShowQuickMessage(string msg){
		// メッセージ内容を上書き
		textMesseage.text = msg;

		// 表示時間を再設定
		_hideTargetTime = Time.unscaledTime + showTime;
		_msgShow = true;

		quickMsgVC.TransStart(true);
	}

}
