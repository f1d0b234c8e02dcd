/*
 * Steps through tutorial pages by alternating two stacked page views, A and B, each animated by
 * its own UIViewController. Each step loads the next sprite into the back view, brings that view
 * to the front and shows it. When the show finishes, the view now behind is hidden and input is
 * accepted again. _nowOdd records which view is in front, _nowTrans blocks Next while a show runs,
 * and _next makes onEndTutorial fire once per enable, passing whether the tutorial was skipped and
 * the 1-based page reached.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Lobby;

/// <summary>
/// チュートリアルUI
/// </summary>
public class UITutorial : MonoBehaviour {

	//チュートリアル画像及びページ送りの変化を制御
	[Header("画像表示用UI参照")]
	[SerializeField]
	private GameObject objTutorialA;
	[SerializeField]
	private GameObject objTutorialB;

	[Header("画像表示用Image参照")]
	[SerializeField]
	private Image imgTutorialA;
	[SerializeField]
	private Image imgTutorialB;

	[Header("入力処理用UI参照")]
	[SerializeField]
	private GameObject objInputUI;

	[Header("Button参照")]
	[SerializeField]
	private Button btnNext;
	[SerializeField]
	private Button btnSkip;

	[Header("ページ番行表示用Text参照")]
	//ページ表示整理のためのUIText
	[SerializeField]
	private Text textNowPage;
	[SerializeField]
	private Text textTotalPage;

	[Header("「次へ」表示GameObject参照")]
	//最終ページ等、次が無い場合、「次へ」ボタンの表示を変更する制御
	[SerializeField]
	private GameObject objNextRight;
	[SerializeField]
	private GameObject objNextLeft;


	//チュートリアル終了時のイベント
	public Action<bool,int>onEndTutorial;

	//実際に表示するView
	private UIViewController _vcTutorialA;
	private UIViewController _vcTutorialB;

	//現在ページ
	private int _nowPage;
	//基礎としているオブジェクトがどちらかを格納するフラグ
	private bool _nowOdd;

	private bool _touchToggle;

	/// <summary>
	/// Guards the listener setup in OnEnable, so re-enabling does not add the same Next and Skip
	/// handlers again.
	/// </summary>
	public bool _setButton = false;

	private bool _nowTrans;

	//スタートが押され終了した状態で、さらに何か処理を呼べば不正な処理を起こす可能性があるので、それを防ぐ
	private bool _next;

	//以下に入る値、の説明と数の参照を書く。
	[Header("説明画像Sprite参照")]
	[SerializeField]
	private Sprite[] sprites = new Sprite[24];

	//「次へ」を右矢印表示に切り替えるページ参照
	[SerializeField]
	[Header("「次へ」表示切り替えページ")]
	private int changePosNext = 20;


	// Update is called once per frame
	void Update () {

	}

	void OnEnable(){
		//インスペクタ上では参照に登録して、UITutorial切り替え時に参照が切れるのを防ぐ
		if (_vcTutorialA == null) {
			_vcTutorialA = objTutorialA.GetComponent<UIViewController> ();
			_vcTutorialB = objTutorialB.GetComponent<UIViewController> ();
		}

		if (!_setButton) {
			btnNext.onClick.AddListener (delegate {
				GoToNext ();
			});
			btnSkip.onClick.AddListener (delegate {
				EndTutorial (true);
			});
			_setButton = true;
		}

		//表示の更新はEnableで行う。ローカライズ変更に合わせるため
		//０から始めるのでページ数は＋1して表示。総数は画像の枚数から入れている。
		_nowPage = 0;
		textNowPage.text = (_nowPage+1).ToString ();
		textTotalPage.text = sprites.Length.ToString();
		//表示優先度の入れ替え
		objTutorialB.transform.SetSiblingIndex(0);
		//画像入れ替え
		//表示している画像はページと一致する。
		//実際の表示画像の参照値-現在ページ（＋1）は次ページの参照値となる
		imgTutorialA.sprite = sprites[_nowPage];
		// B is preloaded with the second page, so sprites needs at least two entries.
		imgTutorialB.sprite = sprites[(_nowPage+1)];
		//遷移後の処理を入れ替え

		_vcTutorialA.onTransEnd = (view)=>{
			switch (view) {
			case true:
				_nowTrans = false;
				break;
			case false:
				break;
			}
		};
		_vcTutorialB.onTransEnd = null;
		//初期化
		_nowPage = 0;
		_nowOdd = true;
		_next = false;
		//次へ表示も通常の「次へ」右表示に切り替え
		objNextRight.SetActive(true);
		objNextLeft.SetActive(false);
		//開始
		_nowTrans = true;
		_vcTutorialA.TransStart(true);
	}


	public void GoToNext() {
		//押したときの処理
		//最終ページに辿り着いていないならいける
		if (_nowPage < sprites.Length-1) {
			if (!_nowTrans) {
				//奇数ページＯＲ偶数ページ
				if (_nowOdd) {
					//次ページの場所を持ってきて、
					objTutorialA.transform.SetSiblingIndex (0);
					imgTutorialB.sprite = sprites [(_nowPage+1) ];
					_vcTutorialB.onTransEnd = (vc)=>{
						switch (vc) {
						case true:
							_nowTrans = false;
							_vcTutorialA.TransStart (false);
							break;
						case false:
							break;
						}
					};

					//下Viewの挙動を変化
					_vcTutorialA.onTransEnd = null;
					_nowOdd = false;
					_nowTrans = true;
					//遷移を開始
					_vcTutorialB.TransStart (true);

				} else {
				
					objTutorialB.transform.SetSiblingIndex (0);
					imgTutorialA.sprite = sprites [(_nowPage+1) ];

					_vcTutorialA.onTransEnd = (vc)=>{
						switch (vc) {
						case true:
							_nowTrans = false;
							_vcTutorialB.TransStart (false);
							break;
						case false:
							break;
						}
					};

					_vcTutorialB.onTransEnd = null;
					_nowOdd = true;
					_nowTrans = true;
					//遷移を開始
					//＝トランジション中は操作をはじく
					_vcTutorialA.TransStart (true);
				}
				//「次のページ」の表示切り替え
				if (_nowPage < changePosNext) {
					objNextRight.SetActive(true);
					objNextLeft.SetActive(false);
				} else {
					objNextRight.SetActive(false);
					objNextLeft.SetActive(true);
				}
				_nowPage ++;
				textNowPage.text = (_nowPage + 1).ToString ();
			}
		}
		//最終ページに辿り着いていたら最終処理を行う
		else 
		{
			// On the last page, Next ends the tutorial as not skipped once the current show has
			// finished.
			if (!_nowTrans) {
				EndTutorial (false);
			}
		}
	}


	/// <summary>
	/// チュートリアルを終了し呼んでいたプロセスにチュートリアルが完了した旨を伝える
	/// </summary>
	/// <param name="isSkip">If set to <c>true</c> is skip.</param>
	public void EndTutorial(bool isSkip = true)
	{
		// Skip can call this in mid-transition; later calls are only logged until OnEnable resets
		// _next.
		if (!_next) {
			if (onEndTutorial != null) {
				Debug.Log ("チュートリアル終了 skip:" + isSkip.ToString () + " page:" + (_nowPage+1).ToString ());
				onEndTutorial (isSkip,(_nowPage + 1));
			} else {
				Debug.Log ("チュートリアル後の遷移が設定されていません");
			}
			_next = true;
		} else {
			Debug.Log ("チュートリアル終了処理処理中");
		}
	}
}
