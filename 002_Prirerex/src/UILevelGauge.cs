/*
 * Fills a level gauge with the progress made inside the current level: level thresholds of 100 and
 * 250 total experience, with 175 earned, give (175-100)/(250-100) = 0.5. At the level cap the
 * gauge is full.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILevelGauge : MonoBehaviour{

	/// <summary>
	/// Only fillAmount is written, so this Image should use the Filled type.
	/// </summary>
	[Header("レベルゲージImage参照")]
	//レベルゲージ参照
	public Image imgGauge;


	/// <summary>
	/// ゲージの値を更新
	/// </summary>
	public void SetGaugeProgress()
	{
		//現在値
		int nowLv = DataBase.Instance._PlayerInfo.player_level;
		//最大値
		int levelCap = DataBase.Instance._PlayerInfo.level_cap;
		//最大未満なら
		if (nowLv < levelCap) {
			//次の値
			int nextExp = DataBase.Instance.GetPlayerExpTable (nowLv + 1);
			//現在の経験合計値
			int nowExp = DataBase.Instance._PlayerInfo.exp;
		
			//現在レベルに至る数値
			int oldExp = DataBase.Instance.GetPlayerExpTable (nowLv);
			//次の値から、現レベルのものを引く。
			nextExp -= oldExp;
			//現在の値から現在レベルに至る数値を引く
			nowExp -= oldExp;
			//経験値の割合
			imgGauge.fillAmount = (float)nowExp / (float)nextExp;
		} else {
			//最大ならゲージ最大
			imgGauge.fillAmount = 1.0f;
		}

	}


}
