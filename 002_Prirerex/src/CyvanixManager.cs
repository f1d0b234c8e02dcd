//**************************************************
// Cyvanix SDKとのやり取り操作、結果取得関数組み込んだManager
//**************************************************
using UnityEngine;
using System;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;

/// <summary>
/// Wraps the FAS user and leaderboard calls the game uses. Every result arrives asynchronously
/// through the public Action fields or a callback argument, so callers set those delegates before
/// calling the matching Get method.
/// </summary>
public class CyvanixManager : MonoBehaviour {

    #region クラス変数
    /// <summary>
    /// Leaderboard id used by every leaderboard query, the score report and both GUI display calls
    /// here, so it must be filled in the Inspector before any of them runs.
    /// </summary>
    public string leaderboard1ID;
    /// <summary>
    /// Receives the signed-in user after GetSineInAccount, or null when the lookup fails;
    /// GetUserWholeScore and GetUserRankAndHiScore assign their own handlers here while they wait
    /// for a lookup.
    /// </summary>
    public Action<User> onGetUser;
    /// <summary>
    /// Values of 0 or more are a score, -1 means no score is registered, and -2 means the query
    /// failed or no user was available.
    /// </summary>
    public Action<int> onGetHiScore;
    /// <summary>
    /// Follows the same convention as onGetHiScore: a ranking position, -1 when the user has no
    /// entry, -2 on error.
    /// </summary>
    public Action<int> onGetRank;
    /// <summary>
    /// Raised only from the modal path of ShowFrLeaderboard, because only that call passes a close
    /// callback.
    /// </summary>
    public Action onLeaderboardClose;

    [HideInInspector]
    public int accountCount;// 現在Cyvanixアカウント数
    [HideInInspector]
    public int useUserNum;// 使用しているユーザーアカウント番号
    /// <summary>
    /// Cached by the last successful GetSineInAccount; while it is null the score and rank queries
    /// look up the account first.
    /// </summary>
    private User useUser;
    #endregion

    void Awake()
    {
        // Registering in Awake rather than Start puts this manager in FasOperator before Start
        // methods run.
        FasOperator.SetFasManager(this);
    }

    // Use this for initialization
    void Start () {
        // The SDK must be initialised before the account check on the next line reads the stored
        // users.
        FAS.Init();
        CheckUserAccount();
    }

    //アカウントチェック
    public void CheckUserAccount()
    {
        var localUsers = FASUser.LoadSignedUpUsers();
        // accountCount mirrors the number of locally stored signed-up users; it is refreshed here,
        // in ChangeLoginAccount and after a successful SignUpAccount.
        accountCount = localUsers.Count;

        if(localUsers.Count > 0){
            Debug.Log("[Cyvanix] アカウント有り:" + localUsers.Count);
        }
        else
        {
            Debug.Log("[Cyvanix] アカウントがありません");
        }
    }
    //ログイン操作変更
    public void ChangeLoginAccount(int userNum)
    {
        //まずログアウト
        FASUser.LogOut();
        Debug.Log("[Cyvanix] ログアウト");

        // アカウント情報取得
        var localUsers = FASUser.LoadSignedUpUsers();
        accountCount = localUsers.Count;

        // アカウント差し替えとログイン操作
        if (accountCount - 1 >= userNum)
        {
            // userNum is a zero-based index into the stored users, so with 3 accounts indices 0 to
            // 2 pass and 3 is rejected. The logout above has already run when an index is
            // rejected.
            FASUser.LogIn(localUsers[userNum].Id, localUsers[userNum].Token, error =>
            {
                if (error != null)
                {
                    // A login failure is only logged; nothing reports it back to the caller.
                    Debug.LogError(error.ToString());
                    return;
                }
                Debug.Log("[Cyvanix] ユーザーログイン : ユーザー番号" + userNum);
            });
        }else
        {
            Debug.LogError("[Cyvanix] ユーザー番号エラー");
        }

    }
    //現在使用しているアカウント情報取得
    public void GetSineInAccount()
    {
        // On failure onGetUser receives null, which the score and rank queries turn into -2.
        FASUser.GetAccount((user, error) =>
        {
            if (error != null)
            {
                Debug.LogWarning("[Cyvanix] ユーザー情報取得エラー:" + error.ToString());
                if(onGetUser != null)onGetUser(null);
            }
            else
            {
                // ユーザー取得用
                Debug.Log("[Cyvanix] ユーザー情報取得:" + user.Name + ", " + user.UserCode + ", " + user.Id + ", " + user.CreatedAt + ", " + user.UpdatedAt);

                // Stored before onGetUser runs, so a handler that calls a score query again finds
                // useUser already set.
                useUser = user;
                if (onGetUser != null) onGetUser(user);
            }
        });
    }
    //新アカウント作成
    public void SignUpAccount(string userName,string userComment)
    {
        // サインアップ
        FASUser.SignUp(userName, userComment, (user, error) =>
        {
            if (error != null)
            {
                // On failure accountCount is left unchanged.
                Debug.LogError("[Cyvanix] ログインエラー:" + error.ToString());
                return;
            }
            // ユーザー取得用
            Debug.Log("[Cyvanix] ユーザー作成:" + user.Name + ", " + user.UserCode + ", " + user.Id + ", " + user.CreatedAt + ", " + user.UpdatedAt);

            // 更新数取得
            var localUsers = FASUser.LoadSignedUpUsers();
            // The stored list is re-read so accountCount includes the account just created.
            accountCount = localUsers.Count;

            Debug.Log("[Cyvanix] アカウント数:" + localUsers.Count);
        });
    }

    //スコア送信
    public bool SetScore(int score,Action<bool> onSendScore)
    {
        // スコア送信
        FASLeaderboard.ReportScore(leaderboard1ID, score, (_score, _error) =>
        {
            if (_error == null)
            {
                // 成功処理
                Debug.Log("[Cyvanix] スコア送信:" + _score.User.Name + " : " + _score.Value);
                if (onSendScore != null) onSendScore(true);
            }
            else
            {
                // 失敗処理
                Debug.LogWarning("[Cyvanix] スコア送信エラー:" + _error.ToString());
                // A failed report also shows a short network message to the player before
                // onSendScore receives false.
                QuickMessage.Show("ランキング登録エラー\nネットワーク接続をご確認ください");

                if (onSendScore != null) onSendScore(false);
            }
        });

        // Returns true at once, before the report finishes; the real outcome arrives later through
        // onSendScore.
        return true;
    }
    //スコア取得
    public void GetUserWholeScore()
    {
        // GetSineInAccount is asynchronous, so when useUser is null the score query waits for the
        // account lookup and continues from its callback.
        if (useUser == null)
        {
            // The caller's handler is kept so the temporary one can restore it and still pass the
            // user on to it.
            Action<User> prevOnGetUser = onGetUser;
            onGetUser = (user) =>
            {
                // Restoring before the retry stops the second call from wrapping this handler
                // again; that retry goes straight to the score query because useUser is already
                // cached.
                onGetUser = prevOnGetUser;
                if (prevOnGetUser != null) prevOnGetUser(user);
                // A null user ends the query with -2 rather than retrying, so a failed lookup does
                // not repeat.
                if (user != null) GetUserWholeScore();
                else if (onGetHiScore != null) onGetHiScore(-2);
            };
            GetSineInAccount();// ログイン確認
            return;
        }

        // リーダーボードでユーザーのスコア情報を取得
        FASLeaderboard.GetUserScores(leaderboard1ID, useUser.Id, Leaderboard.UsedScoreTypes.BestScore, (scores, meta, error) =>
        {
            if (error == null && scores != null)
            {
                // The query asks for BestScore, so the first entry is taken as the high score; an
                // empty list means the user has no score yet and yields -1.
                if (scores.Count > 0)
                {
                    if (onGetHiScore != null){
                        Debug.Log("スコア取得" + scores);
                        onGetHiScore(scores[0].Value);
                    } 
                }
                else
                {
                    if (onGetHiScore != null) onGetHiScore(-1);
                }
            }
            else
            {
                if (onGetHiScore != null) onGetHiScore(-2);
                Debug.Log("[Cyvanix] スコア取得エラー:" + error.ToString());
            }
        });
    }
    //ランキング取得
    public void GetUserRankAndHiScore(FASLeaderboard.Period fasPeriod = FASLeaderboard.Period.Weekly)
    {
        if (useUser == null) 
        {
            // The handler passes on whatever arrives, including null, so GetUserRankAndScore
            // reports -2 when the lookup fails.
            onGetUser = (user) => 
            {
                GetUserRankAndScore(user, fasPeriod);
            };
            GetSineInAccount();// ユーザー情報取得
        }
        else
        {
            GetUserRankAndScore(useUser, fasPeriod);
        }
    }

    private void GetUserRankAndScore(User user, FASLeaderboard.Period period)
    {
        if (user != null)
        {
            var leaderboardId = this.leaderboard1ID;
            // ユーザーのランキングを取得
            FASLeaderboard.GetUserRank(leaderboardId, user.Id, period, (rank, error) =>
            {
                if (error == null)
                {
                    // A null rank without an error means the user has no score on this board for
                    // the period, which both callbacks receive as -1.
                    if (rank != null)
                    {//ランキングにスコアが登録されている時の処理
                        if (onGetRank != null) onGetRank(rank.Ranking);
                        if (onGetHiScore != null) onGetHiScore(rank.Score.Value);

                        Debug.Log("[Cyvanix] ランキング＆スコア取得" + rank.Ranking.ToString() + ":" + rank.Score.Value.ToString());
                    }
                    else
                    {//ランキングにスコアが登録されてない時の処理
                        if (onGetRank != null) onGetRank(-1);
                        if (onGetHiScore != null) onGetHiScore(-1);

                        Debug.Log("[Cyvanix] ランキング＆スコア登録がありません");
                    }
                }
                else
                {
                    //エラー。
                    if (onGetRank != null) onGetRank(-2);
                    if (onGetHiScore != null) onGetHiScore(-2);
                    Debug.LogError("[Cyvanix] ランク＆スコア取得エラー: " + error.ToString());
                }
            });
        }
        else
        {
            // Without a user, both callbacks receive -2 and the player sees the network message.
            if (onGetRank != null) onGetRank(-2);
            if (onGetHiScore != null) onGetHiScore(-2);
            Debug.LogWarning("[Cyvanix] ランク＆スコア取得エラー:ユーザー情報がありません");
            QuickMessage.Show("ランキング取得エラー\nネットワーク接続をご確認ください");
        }
    }

    public void GetRankingList(Action<string> onGetRankList)
    {
        // Builds one "name:score" line per entry, so two entries give "A:120\nB:80\n" with a
        // trailing newline. On error the callback receives the literal "Error". onGetRankList is
        // invoked without a null check, so callers must pass one.
        string rankingTemp = string.Empty;

        // ランキングを取得
        FASLeaderboard.GetRanking(leaderboard1ID, (ranking, meta, error) =>
        {
            if (error == null)
            {
                for (int i = 0; i < ranking.Count; i++)
                {
                    rankingTemp += ranking[i].User.Name + ":";
                    rankingTemp += ranking[i].Value + "\n";
                }
                onGetRankList(rankingTemp);
                Debug.Log("[Cyvanix] ランキング全体取得");
            }
            else
            {
                //エラー。
                onGetRankList("Error");
                Debug.LogError("[Cyvanix] ランキング取得エラー: " + error.ToString());
            }
        });        
    }
    //ランキング遷移(デフォルトfalse)
    public void ShowFrLeaderboard(bool isModal = false)
    {
        // リーダーボードGUIを出しつつ、Web GUIを使ってヘッダに戻るボタンを表示
        if (isModal)
        {
            // Only the modal call registers a close callback, so onLeaderboardClose fires only
            // when isModal is true.
            FASGui.ShowLeaderboard(leaderboard1ID, "HomeMain", true,()=>{
                if(onLeaderboardClose != null) onLeaderboardClose();
            });
        }
        else//モーダルなし
        {
            FASGui.ShowLeaderboard(leaderboard1ID, string.Empty, false, null);
        }
    }
}
