/*
 * Forwards score sends, rank and hi-score requests, and leaderboard display to a CyvanixManager
 * registered through SetFasManager. Most calls only log when no manager is registered. After a
 * score send, the manager's callback reports whether it was sent. SendScore mirrors that into the
 * player's FasSendScore and FasSendHiScore flags and saves only when one of them changed. The
 * hi-score getters install the caller's handler on the manager before requesting a period.
 */
using UnityEngine;

/// <summary>
/// Static front for CyvanixManager leaderboard sends and rank lookups.
/// </summary>
public static class FasOperator
{
	public static CyvanixManager fasManager;

	/// <summary>
	/// Set true by the first registration; nothing here sets it back.
	/// </summary>
	public static bool fasEnable = false;

	/// <summary>
	/// フレスビ集計期間指定
	/// </summary>
	public enum FasPeriod
	{
		WHOLE,
		WEEK,
		DAY,
	}

	/// <summary>
	/// Cyvanix登録メソッド
	/// </summary>
	/// <param name="fasM"></param>
	public static void SetFasManager(CyvanixManager fasM)
	{
		if (fasManager == null)
		{
			fasManager = fasM;
			fasEnable = true;
			Debug.Log("FasOperatorにCyvanixManagerを登録しました");
		}
		else
		{
			Debug.Log("SoCyvanixManagerは既に登録済みです");
		}
	}

	/// <summary>
	/// ユーザスコア送信メソッド
	/// </summary>
	/// <param name="score">スコア</param>
	public static void SendScore(int score)
	{
		if (fasManager != null)
		{
			Debug.Log("[Cyvanix] スコア送信呼び出し");

			// nowSend is the send outcome supplied by the manager's callback.
			fasManager.SetScore(score, (nowSend) =>
			                        {
				bool hiScoreFlag = false;
				// スコアがハイスコアだったかの判定
				if(DataBase.Instance._PlayerInfo.high_score == score)
					hiScoreFlag = true;
				else
					hiScoreFlag = false;

				// 送信前数値
				int beforeFasSS = DataBase.Instance._PlayerInfo.FasSendScore;
				int beforeFasSHS = DataBase.Instance._PlayerInfo.FasSendHiScore;

				// データ変更
				// スコア送信フラグの整合
				if (nowSend == true)
				{
					DataBase.Instance._PlayerInfo.FasSendScore = 1;
					Debug.Log("FasSendScore:1");
					
					// ハイスコアを通常スコアの時に送信した場合もハイスコア送信フラグに整合をつける
					if (hiScoreFlag == true)
					{
						DataBase.Instance._PlayerInfo.FasSendHiScore = 1;
						Debug.Log("FasSendHiScore:1");
					}
				}
				else
				{
					DataBase.Instance._PlayerInfo.FasSendScore = 0;
					Debug.Log("FasSendScore:0");

					if (hiScoreFlag == true) 
					{
						DataBase.Instance._PlayerInfo.FasSendHiScore = 0;
						Debug.Log("FasSendHiScore:0");
					}
				}

				// 前後で値が変更されていた場合は、DataBaseのセーブを行う
				if (beforeFasSS != DataBase.Instance._PlayerInfo.FasSendScore ||
				    beforeFasSHS != DataBase.Instance._PlayerInfo.FasSendHiScore)
				{
					// セーブ
					DataBase.Instance.SavePlayerInfo();
					Debug.Log("DataBase保存");
				}
			                        }
			                        );
		}
		else
		{
			Debug.Log("SoCyvanixManagerが未設定です");
		}
	}

	/// <summary>
	/// 全期間のハイスコア(int型)を取得するメソッド
	/// </summary>
	/// <param name="onGetScore">
	/// スコア取得時のコールバック
	/// 取得したスコアが引数に返ってきているので
	/// スコアデータをint型などで保存できる
	/// </param>
	public static void GetWholeHiScore(System.Action<int> onGetScore)
	{
		// Without a manager the request is dropped without a log, and onGetScore is never called.
		if (fasManager != null)
		{
			// イベント初期化
			fasManager.onGetRank = null;

			// イベント設定
			fasManager.onGetHiScore = onGetScore;

			GetUserRankAndHiScore (FasPeriod.WHOLE);
		}
	}
	/// <summary>
	/// 週間ランキング
	/// </summary>
	public static void GetWeekHiScore(System.Action<int> onGetScore)
	{
		// Same as the whole-period getter but for the weekly period, and also silent when no
		// manager is set.
		if (fasManager != null)
		{
			// イベント初期化
			fasManager.onGetRank = null;
			
			// イベント設定
			fasManager.onGetHiScore = onGetScore;
			
			GetUserRankAndHiScore (FasPeriod.WEEK);
		}
		
	}
	/// <summary>
	/// ユーザ別ランキング・スコア取得メソッド
	/// </summary>
	/// <param name="period">集計期間</param>
	public static void GetUserRankAndHiScore(FasPeriod period)
	{
		if (fasManager != null)
		{
			Cyvanix.AppSteroid.FASLeaderboard.Period fasP;
			
			switch (period)
			{
			case FasPeriod.DAY:
				fasP = Cyvanix.AppSteroid.FASLeaderboard.Period.Daily;
				break;
			case FasPeriod.WEEK:
				fasP = Cyvanix.AppSteroid.FASLeaderboard.Period.Weekly;
				break;
			// DAY maps to Daily and WEEK maps to Weekly; WHOLE and any other value fall back to
			// Whole.
			default:
				fasP = Cyvanix.AppSteroid.FASLeaderboard.Period.Whole;
				break;
			}

			fasManager.GetUserRankAndHiScore(fasP);
		}
		else
		{
			Debug.Log("SoCyvanixManagerが未設定です");
		}
	}

	/// <summary>
	/// リーダーボードを表示するメソッド
	/// </summary>
	/// <param name="showMode">リーダーボードの表示状態フラグ[TRUE:表示][FALSE:非表示]</param>
	public static void ShowLeaderboard(bool showMode)
	{
		if (fasManager != null)
		{
			fasManager.ShowFrLeaderboard(showMode);
		}
		else
		{
			Debug.Log("SoCyvanixManagerが未設定です");
		}
	}
}
