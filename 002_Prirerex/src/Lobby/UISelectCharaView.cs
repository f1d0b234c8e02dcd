/*
 * Shows or hides each character image to match the getList flags, index for index with
 * objCharaImage. A shadow copy of the flags lets Update notice changes made through SetGetState or
 * in the Inspector, and refresh only the affected image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lobby
{
    public class UISelectCharaView : MonoBehaviour
    {
        #region ButtonView
        #region GameObject
        [SerializeField]
        [Header("キャラオブジェクト参照")]
        public GameObject[] objCharaImage;     //!< キャラ画像
        #endregion
        #region Bool
        [SerializeField]
        [Header("取得済みフラグ")]
        public bool[] getList; // キャラごとのフラグ
        /// <summary>
        /// Holds the flags as last applied to the images; it is sized from getList in Awake.
        /// </summary>
        private bool[] _prevGetList;
        #endregion
        #region MonoBehaviour
        private void Awake()
        {
            _prevGetList = new bool[getList.Length];
            DisplayedUpdate();
        }

        private void Update()
        {
            // Only the first changed index is refreshed per frame, so several changes are applied
            // over several frames.
            for (int i = 0; i < getList.Length; i++)
            {
                if (_prevGetList[i] != getList[i])
                {
                    DisplayedUpdate(i);
                    break;
                }
            }
        }
        #endregion
        #endregion

        #region function

        //! getListを取得したか未取得に変更する
        //! 第一引数 : charaNum(キャラ別番号/0=>メイ,1=>正樹)
        //! 第二引数 : getFlag(キャラ取得フラグ/bool)
        public void SetGetState(int charaNum, bool getFlag){
            // Does not refresh the image itself; Update picks up the change on the next frame.
            getList[charaNum] = getFlag;
        }

        //! キャラの表示を更新する
        public void DisplayedUpdate(){
            for(int i = 0; i < getList.Length; i++){
                DisplayedUpdate(i);
            }
        }

        //! キャラの表示を更新する
        public void DisplayedUpdate(int charaNum)
        {
            if (getList[charaNum])
            {
                if (!objCharaImage[charaNum].activeSelf)
                {

                    objCharaImage[charaNum].SetActive(true);
                }
            }
            else
            {
                if (objCharaImage[charaNum].activeSelf)
                {

                    objCharaImage[charaNum].SetActive(false);
                }
            }

            // Recording the applied flag stops Update from refreshing this index again.
            _prevGetList[charaNum] = getList[charaNum];
        }


        #endregion
    }
}
