//****************************************************
// ロビーのダイアログの挙動制御スクリプト
// 文面可変認証ダイアログ「OK」「キャンセル」
//****************************************************
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Lobby
{
    /// <summary>
    /// UI挙動管理
    /// </summary>
    public class UIGenericDialog : MonoBehaviour
    {
        #region 各種参照，変数定義

        [SerializeField]
        [Header("UIViewController参照")]
        public UIViewController thisVC;// UIViewController下

        [Header("テキスト参照")]
        [SerializeField]
        public Text textMesseage;// メッセージ
        public Text textBtnConfirmed;// OKボタン
        public Text textBtnCancel;// キャンセルボタン

        [Header("ボタンObject参照")]
        [SerializeField]
        public GameObject objBtnConfirmed;// OKボタン
        public GameObject objBtnCancel;// キャンセルボタン

        // 各種ボタンコンポーネント
        [HideInInspector]
        public Button btnConfirmed;
        [HideInInspector]
        public Button btnCancel;
        
        // ボタン押下通知
        public Action<bool> onButtonPush;

        #endregion

        #region 外部公開用

        //メッセージのみ
        public string message { set { textMesseage.text = value; } }

        #endregion

        // 初期化
        void Awake()
        {
            //ボタンコンポーネント参照
            btnConfirmed = objBtnConfirmed.GetComponent<Button>();
            // The Button references are filled here, which is why they are hidden from the
            // Inspector; objBtnConfirmed and objBtnCancel must each carry a Button component.
            btnCancel = objBtnCancel.GetComponent<Button>();
        }

        #region ボタン挙動
        /// <summary>
        /// The OK button sends true and ButtonCancel sends false through the single onButtonPush
        /// callback; with no callback set, a press does nothing.
        /// </summary>
        public void ButtonConfirmed()
        {
            if (onButtonPush != null) onButtonPush(true);
        }
        public void ButtonCancel()
        {
            if (onButtonPush != null) onButtonPush(false);
        }

        #endregion
    }
}
