//*****************************************
// キャラクターエリアの挙動スクリプト
//*****************************************
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    /// <summary>
    /// UI挙動
    /// </summary>
    public class UICharacterView : MonoBehaviour
    {
        /// <summary>
        /// characters and getList are indexed by the same character number, so both must be at
        /// least as long as any charaNum passed to SetGetState or DisplayedUpdate.
        /// </summary>
        [SerializeField]
        [Header("各キャラ表示 各種参照")]
        public CharaViewParams[] characters;// 各キャラ管理クラス
        //操作変数
        [Header("キャラ取得済みフラグ")]
        [SerializeField]
        public bool[] getList;// キャラ取得リスト
        //監視
        private bool[] _prevGetList;// 監視用

        /// <summary>
        /// The setters below only write these texts; nothing here reads the numbers back.
        /// </summary>
        [SerializeField]
        [Header("プレイヤーレベル各種参照")]
        public Text textPlayerLv;// プレイヤーLv
        public Text textNextLv;// 次ゲットＬｖ
        public Text textRequireLv;// 次まであと何Lvか


        [Header("一郎太ボイスText参照")]
        [SerializeField]
        public Text textIchiVoiceUnlock;

        // 保持変数呼び出し外部からの変更
        public int playerLv { set { textPlayerLv.text = value.ToString(); } }
        /// <summary>
        /// Negative values show "--", as when LobbyStateManager passes -1 because no unlock level
        /// lies above the player's level.
        /// </summary>
        public int  nextGetLv
        {
            set { 
                if (value >= 0) textNextLv.text = value.ToString();
                else textNextLv.text ="--";  
            }
        }
        /// <summary>
        /// Follows the same rule: at player level 30 with no higher unlock level, the value arrives
        /// as -1 - 30 = -31 and shows "--".
        /// </summary>
        public int getRequireLv
        {
            set 
            {
                if (value >= 0) textRequireLv.text = value.ToString();
                else textRequireLv.text = "--";  
            }
        }

        /// <summary>
        /// Sized from getList, so the Inspector array length fixes its size; DisplayedUpdate writes
        /// it at the same index.
        /// </summary>
        void Awake()
        {
            //監視用変数初期化
            _prevGetList = new bool[getList.Length];
        }

        void Update()
        {
        }

        //一郎太ボイスアンロック設定
        public void SetIchiVoiceUnlock(int vGet,int vAll)
        {
            textIchiVoiceUnlock.text = "ボイス(" + vGet.ToString() + "/" + vAll.ToString() + ")";
        }

        //キャラ取得
        public void SetGetState(int charaNum, int lv, int voiceGet,int voiceAll, bool getFlag ,bool viewUpdate=true)
        {//取得状態:／取得状態表示更新
            // The flag and texts change at once; with viewUpdate false the on/off objects keep
            // their old state until DisplayedUpdate is called, as LobbyStateManager does right
            // after.
            getList[charaNum] = getFlag;
            characters[charaNum].lv = lv;
            characters[charaNum].textVoice.text = "ボイス(" + voiceGet.ToString() + "/" + voiceAll.ToString() + ")";
            if(viewUpdate)DisplayedUpdate(charaNum);
        }

        //表示状態更新
        public void DisplayedUpdate(int charaNum)
        {
            // An object is switched only when its activeSelf differs from the target, so repeated
            // calls with an unchanged flag do nothing, and the on and off objects end in opposite
            // states.
            if(getList[charaNum])
            {//取得状態オン時
                if(!characters[charaNum].objCharacterOn.activeSelf)
                {//OFFなら表示状態に変更
                    characters[charaNum].objCharacterOn.SetActive(true);
                }
                if(characters[charaNum].objCharacterOff.activeSelf)
                {//ONなら非表示状態に変更
                    characters[charaNum].objCharacterOff.SetActive(false);
                }

            }
            else
            {//取得状態オフ時
                if (!characters[charaNum].objCharacterOff.activeSelf)
                {//OFFなら表示状態に変更
                    characters[charaNum].objCharacterOff.SetActive(true);
                }
                if (characters[charaNum].objCharacterOn.activeSelf)
                {//ONなら非表示状態に変更
                    characters[charaNum].objCharacterOn.SetActive(false);
                }
            }
            //ラストフレームでの取得状態更新
            _prevGetList[charaNum] = getList[charaNum];
        }
    }

    //各キャラクターエリアのパラメーター
    [System.Serializable]
    public class CharaViewParams
    {
        /// <summary>
        /// objCharacterOn is shown for an obtained character and objCharacterOff otherwise; after
        /// DisplayedUpdate exactly one of the two is active.
        /// </summary>
        public GameObject objCharacterOn;
        public GameObject objCharacterOff;
        public Text textLv;
        public Text textVoice;

        // 変数呼び出し
        public int lv { set { textLv.text = value.ToString(); } }
    }
}
