/*
 * Fills the referenced UIGameManager with fixed sample values when the scene starts: sound
 * volumes, character, level and score fields, and the result-screen figures. The dialogs it feeds
 * can then be viewed without real game data.
 */
using UnityEngine;

public class GameDialogSample : MonoBehaviour {

	[Header("UIGameManager参照")]
	[SerializeField]
	public UIGameManager uiManager;

	void Start () {
		SetTestValues();
	}
	
	/// <summary>
	/// uiManager must be assigned in the Inspector, because Start calls this method and every line
	/// writes through that reference.
	/// </summary>
	void SetTestValues () {
		// SOUND SETTINGS
		uiManager.volBGM 	= 25;
		uiManager.volSE 	= 50;
		uiManager.volVoice 	= 75;

		uiManager.maxChain = 320;
		uiManager.charaVoiceUnlockImg = 1;
		uiManager.charaVoiceUnlockInfo = "麗 No" + 3;
		uiManager.charaVoiceNum = 3;
		uiManager.charaVoiceMaxNum = 15;
		uiManager.charaImgLvUp = 2;
		uiManager.charaLv = 10;
		uiManager.charaGetInfo = "茂平を手に入れた！";
		uiManager.charaGetImg = 6;
		uiManager.userLv = 50;
		uiManager.hiScore = 16384;

		uiManager.resultScore = 50000;
		uiManager.resultLvBonus = 55000;
		uiManager.resultLvBonusP = 55;

		uiManager.resultPlayerLv = 50;
		uiManager.resultGetExp = 555;

		uiManager.resultWeekHiScore 	= 80000;
		uiManager.resultTotalHiScore 	= 120000;

	}
}
