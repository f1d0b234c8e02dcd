/*
 * Fills the ranking panel with the player's overall and weekly rank and high score, fetched
 * through FasOperator. LoadFASRankAndScore installs result handlers on the shared fasManager and
 * requests the whole-period values. Once the whole-period high score arrives,
 * LoadFASRankAndScore_Week swaps in its own handlers and requests the weekly values. When
 * FasOperator is not enabled, all four fields show dashes and a network error message appears.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRankingView : MonoBehaviour {

    #region ButtonView

    #region Text
    [Header("単体ランキング表示参照")]
    public Text textWholeRank;  // 総合の自分の順位が表示されるText
    public Text textWholeHiScore;   // 総合の自分のハイスコアが表示されるText
    public Text textWeekRank;   // 週間の自分の順位が表示されるText
    public Text textWeekHiScore;    // 週間の自分のハイスコアが表示されるText
    #endregion

    #region Flag
    [Header("テストウィンドウ表示フラグ")]
    public bool testWindow;
    #endregion

    #endregion

    #region function

    public void LoadFASRankAndScore() {
        if(FasOperator.fasEnable) {
            FasOperator.fasManager.onGetRank = (rank) => {
                // A rank of 0 or more is shown as is, -1 means not registered, and any other
                // negative value is shown as an error; the score handlers below follow the same
                // rule.
                if(rank >= 0) {
                    textWholeRank.text = rank.ToString();
                }
                else if(rank == -1) {
                    textWholeRank.text = "未登録";
                }
                else {
                    textWholeRank.text = "エラー";
                }
            };
            FasOperator.fasManager.onGetHiScore = (score) => {
                if(score >= 0) {
                    textWholeHiScore.text = UICommon.GetCommaDelimitedStr(score);
                }
                else if(score == -1) {
                    textWholeHiScore.text = "未登録";
                }
                else {
                    textWholeHiScore.text = "エラー";
                }
                // The weekly request is chained here, after the whole-period score, because both
                // periods share the same pair of handlers.
                LoadFASRankAndScore_Week();
            };
            FasOperator.GetUserRankAndHiScore(FasOperator.FasPeriod.WHOLE);
        }
        else {
            textWholeRank.text = "--------";
            textWholeHiScore.text = "--------";
            textWeekRank.text = "--------";
            textWeekHiScore.text = "--------";
            QuickMessage.Show("ランキング取得エラー\nネットワーク接続をご確認ください");
            Debug.LogWarning("Cyvanixの準備が出来ていません");
        }
    }

    public void LoadFASRankAndScore_Week() {
        // The weekly handlers replace the whole-period ones and stay installed after the call.
        FasOperator.fasManager.onGetRank = (rank) => {
            if(rank >= 0) {
                textWeekRank.text = rank.ToString();
            }
            else if(rank == -1) {
                textWeekRank.text = "未登録";
            }
            else {
                textWeekRank.text = "エラー";
            }
        };
        FasOperator.fasManager.onGetHiScore = (score) => {
            if(score >= 0) {
                textWeekHiScore.text = UICommon.GetCommaDelimitedStr(score);
            }
            else if(score == -1) {
                textWeekHiScore.text = "未登録";
            }
            else {
                textWeekHiScore.text = "エラー";
            }
        };
        FasOperator.GetUserRankAndHiScore(FasOperator.FasPeriod.WEEK);
    }

    #endregion
}
