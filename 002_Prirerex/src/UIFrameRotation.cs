//*********************************************
// スキルアクティベートウィンドウの背景回転
//*********************************************
using UnityEngine;

/// <summary>
/// スキルアクティブウィンドウ背景回転
/// </summary>
public class UIFrameRotation : MonoBehaviour {

    [Header("ターゲットRectTransform")]
    [SerializeField]
    private RectTransform targetRT;
    [Header("1フレーム辺りの回転量")]
    [SerializeField]
    private float rot = 5.0f;

    // UI回転処理に使う変数
    private Vector3 nowERot = new Vector3();

    /// <summary>
    /// Adds rot degrees per frame, not per second, so the speed follows the frame rate: at 60 fps
    /// the default 5 gives 300 degrees a second. The wrap keeps z near 0 to 360, e.g. 358 + 5 = 363
    /// becomes 3.
    /// </summary>
    void Update () {
        // オイラー情報取得
        nowERot = targetRT.localEulerAngles;
        //回転量指定
        nowERot.z += rot;
        // 回転ループ制御
        if (nowERot.z > 360) nowERot.z -= 360;
        else if (nowERot.z < 0) nowERot.z += 360;
        // オイラー情報ぶち込み
        targetRT.localEulerAngles = nowERot;
    }
}
