/*
 * Displays the player's record numbers in Text fields; only the player level has a setter, which
 * writes the value's decimal text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    public class UIRecordView : MonoBehaviour 
    {
        #region ButtonView

        #region Text
        [SerializeField]
        [Header("数値部分 各種参照")]
        public Text textPlayerLv; // プレイヤーレベル
        public Text textWholeHiScore; // 総合ハイスコア
        public Text textWeekHiScore;  // 週間ハイスコア
        public Text textMaxChain; // 最大連鎖記録
        public Text textPlayCount; // プレイ回数
        #endregion

        #endregion

        #region setter

        //! プレイヤーレベル設定
        public int playerLv{
            // Write-only: with no getter, the level cannot be read back from here.
            set{
                textPlayerLv.text = value.ToString();
            }
        }

        #endregion
    }
}
