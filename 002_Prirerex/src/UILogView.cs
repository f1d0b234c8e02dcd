/*
 * Shows Unity log output in an on-screen Text. When stackTraceMode is set at Start, it subscribes
 * to Application.logMessageReceived. Each message is formatted, optionally with the log's stack
 * trace or a fresh System.Diagnostics trace, coloured by type, numbered and appended, and the text
 * is trimmed once it grows too long.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;

// ログ表示UI
public class UILogView : MonoBehaviour {

	[Header("UI設定")]
	public GameObject objLogView;
	public Text logText;
	[HideInInspector]
	public bool view;

	[Header("コンソール内容表示関連設定")]
	public bool stackTraceMode;  // true=コンソールログハンドリングON
	public bool viewTraceLine;   // true=ConsoleView内でスタックトレース表示
	public bool systemTrace;     // true=ConsoleView内でシステムスタックトレースを表示

	private int _logCount;             // ログ処理された回数
	public int logMaxStr = 10000;      // ログTextの最大文字数
	private int logStrMargine = 1000;  // ログTextのマージン

	void Awake(){
		logText.text="Start\n";
	}

	void Start () {
		view = objLogView.activeSelf;
		if(stackTraceMode){
			// The subscription is made only if stackTraceMode is already set at Start; changing
			// the flag later has no effect.
			Application.logMessageReceived += new Application.LogCallback(ConsoleCallbackHandler);
		}
	}

	public void ChangeView(){
		if(view){
			objLogView.SetActive(false);
			view = false;
		}else{
			objLogView.SetActive(true);
			view = true;
		}
	}

	private void ConsoleCallbackHandler(string condition ,string stackTrace, LogType type){
		string msg;
		if (viewTraceLine) {
			// Debug.Logの記述元スクリプトを画面に出力
			msg = condition + ":" + stackTrace + " [" + type.ToString() + "]";
		} else {
			// Debug.Logの記述元スクリプトを非表示に
			msg = condition + " [" + type.ToString() + "]";
		}
		if (systemTrace) {
			// スタックトレース（システム）をログ画面に表示
			StackTrace systemStackTrace = new StackTrace (true);
			msg += ":" + systemStackTrace.ToString ();
		}
		// 警告（黄色）・非表示状態のエラー（赤色）
		if(type == LogType.Warning){
			msg = "<color=#ffff00>" + msg + "</color>";
		}else if(!view && type == LogType.Error){
			msg = "<color=#ff3333>" + msg + "</color>";
		}

		AddLog(msg);
	}

	public void AddLog(string logTxt){
		// Each entry is prefixed with a running index starting at 0.
		string msg = "[" + _logCount.ToString() + "]" + logTxt + "\n";
		logText.text += msg;
		_logCount ++;
		LogAdjustment();
	}

	public void LogAdjustment(){
		// Once the text exceeds logMaxStr plus the margin (11000 characters by default), its first
		// 1000 characters are dropped, which can cut an entry in the middle.
		if(logText.text.Length > (logMaxStr + logStrMargine)){
			logText.text = logText.text.Substring(logStrMargine);
		}
	}

}
