//*****************************************
// ロビーキャラクターランダム挙動
//*****************************************
using UnityEngine;
using UnityEngine.UI;
namespace Lobby
{
    //ImageChengerクラス
    public class UIImgRndChanger : MonoBehaviour
    {
        public Image targetImage;
        public ChangeImg[] imgList;

        void Awake()
        {
            int num = 0;

            // 表示可能画像検索
            for (int i = 0, max = 5; i < max; i++)
            {//表示可能Img検索 最大5回
                // Up to five random picks look for an image whose enable flag is set. If all five
                // miss, index 0 is used whether or not it is enabled. With four images and only
                // one enabled, each pick finds it with chance 1/4.
                num = UnityEngine.Random.Range(0, imgList.Length);
                if (imgList[num].enable) break;
                if (i == max - 1) num = 0;
            }

            //画像反映
            targetImage.sprite = imgList[num].sprite;
        }

    }

    //ランダム対象クラス
    [System.Serializable]
    public class ChangeImg
    {
        public Sprite sprite;
        public bool enable = true;
    }
}
