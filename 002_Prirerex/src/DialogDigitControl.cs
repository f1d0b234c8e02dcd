/*
 * Draws a non-negative number as digit sprites and shows one, two or three digit objects to match
 * its size. setNumForce sets the shown and target values together and draws at once.
 */
using UnityEngine;

/// <summary>
/// DialogDigitControlの管理
/// </summary>
public class DialogDigitControl : MonoBehaviour
{
	public bool drawZero;// 0スコア時にスコア表示があるか消えているか（レベル等は0表示もしたいのでこのフラグが必要）

	int CountLevel, targetNum, currentNum;
	float timer;

	public UnityEngine.UI.Image[] uiImageScoreDigits;
	public UnityEngine.Sprite[] numSprites;

	public GameObject objDigit0;
	public GameObject objDigit1;
	public GameObject objDigit2;
	
	// スコアを描画する
	private void Draw()
	{
		// 0以下は無理
		int workScore = Mathf.Max(0, currentNum);
		
		// 数字表示を更新する
		for (int i = 0; i < uiImageScoreDigits.Length; i++)
		{
			// 最下位桁から描画する
			int val = workScore % 10;
			// Image 0 holds the ones digit. Once the remaining value reaches 0, higher images are
			// skipped and keep their old sprites, unless drawZero is set. E.g. 47 on three images
			// draws 7, then 4, then skips the third; 0 draws nothing.
			if (val == 0 && workScore == 0 && !drawZero) {
				continue;
			}
			uiImageScoreDigits[i].sprite = numSprites[val];
			
			// 次の桁へ
			workScore /= 10;
		}
	}

	public void setNumForce(int num)
	{
		targetNum = num;
		currentNum = num;
		Draw();
		// 100 or more shows all three objects, and 10 to 99 shows two. Anything else, negatives
		// included, shows only the first.
		if (100 <= num) {
			if (objDigit0 != null) objDigit0.SetActive(true);
			if (objDigit1 != null) objDigit1.SetActive(true);
			if (objDigit2 != null) objDigit2.SetActive(true);
		} else if (10 <= num && num <= 99) {
			if (objDigit0 != null) objDigit0.SetActive(true);
			if (objDigit1 != null) objDigit1.SetActive(true);
			if (objDigit2 != null) objDigit2.SetActive(false);
		} else {
			if (objDigit0 != null) objDigit0.SetActive(true);
			if (objDigit1 != null) objDigit1.SetActive(false);
			if (objDigit2 != null) objDigit2.SetActive(false);
		}
	}
}
