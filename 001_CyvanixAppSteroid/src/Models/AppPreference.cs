using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// FASアプリケーション設定
    /// </summary>
    public class AppPreference
    {
        /// <summary>
        /// All strings start null and all flags start false until set.
        /// </summary>
        public AppPreference()
        {
        }

        /// <summary>
        /// 新規ユーザ登録時のデフォルトのユーザ名
        /// </summary>
        public string DefaultUserName { get; set; }

        /// <summary>
        /// ゲストユーザのユーザ名が、既存のユーザ名と競合した場合の処理方法
        /// </summary>
        public string BehaviorOnConflictUserName { get; set; }

        /// <summary>
        /// アプリケーションのストアページのURL（App Store or Google Play）
        /// </summary>
        public string StoreUrl
        {
            // Chooses the URL by the running player: iTunesUrl on iOS, GooglePlayUrl on Android.
            // Every other platform, including the editor, gets an empty string.
            get
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return iTunesUrl;
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    // On iOS or Android the result is null if the matching URL was never set; only
                    // the fallback branch is guaranteed non-null.
                    return GooglePlayUrl;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// アプリケーション共有時のデフォルトのテキスト
        /// </summary>
        public string AppShareText { get; set; }

        /// <summary>
        /// イベント共有時のデフォルトのテキスト
        /// </summary>
        public string EventShareText { get; set; }

        /// <summary>
        /// ビデオ共有時のデフォルトのテキスト
        /// </summary>
        public string VideoShareText { get; set; }

        /// <summary>
        /// App StoreのURL
        /// </summary>
        public string iTunesUrl { get; set; }

        /// <summary>
        /// Google Playのページへ直接遷移できるようにするURL
        /// </summary>
        public string GooglePlayUrl { get; set; }

        /// <summary>
        /// ゲームタイトル
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// スレッド作成可能か
        /// </summary>
        public bool CanCreateThread { get; set; }

        /// <summary>
        /// 運営にフレンド申請を自動で送信するかどうか
        /// </summary>
        public bool SendFriendRequestToCsr { get; set; }

        /// <summary>
        /// ユーザー名がユニークかどうか
        /// </summary>
        public bool EnforceUniqueUserName { get; set; }

        /// <summary>
        /// ユーザー名を自動で付けるかどうか
        /// </summary>
        public bool EnableUserNameGeneration { get; set; }

    }
}
