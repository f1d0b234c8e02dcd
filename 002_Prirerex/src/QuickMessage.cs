/*
 * Static entry point that forwards text to the one registered UIQuickMesseage; the first
 * registration wins, and Show only logs when none is registered.
 */
using UnityEngine;

public static class QuickMessage {

	private static UIQuickMesseage uiQuickMesseage;

	public static void SetUIQuickMsg(UIQuickMesseage uiQMsg){
		if(uiQuickMesseage == null){
			uiQuickMesseage = uiQMsg;
			Debug.Log("QuickMessageにUIQuickMesseageを登録");
		}else{
			Debug.Log("UIQuickMesseageは既に登録済みです");
		}
	}

	public static void Show(string msg){
		if(uiQuickMesseage != null){
			Debug.Log("クイックメッセージ表示");
			uiQuickMesseage.ShowQuickMessage(msg);
		}else{
			// uiQuickMesseageにnullアクセスが来た場合の処理
			Debug.Log("クイックメッセージを表示出来ません");
		}
	}

}
