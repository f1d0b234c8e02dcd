/*
 * Shows a level number with digit images. SetPlayerLevel turns on one, two or three digit objects
 * according to the level's size, then puts the matching numSprites sprite into each score image,
 * ones digit first.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerControl : MonoBehaviour
{
	public bool drawZero;
	public GameObject uiPlayerLevel;
	public Image uiImageDigit0;
	
	public Image[] uiImageScoreDigits;
	public Sprite[] numSprites;
	
	public GameObject objDigit0;
	public GameObject objDigit1;
	public GameObject objDigit2;

	void Start()
	{
		float scale = 0.33f;
		for (int i = 0; i < uiImageScoreDigits.Length; ++i)
		{
			uiImageScoreDigits[i].GetComponent<RectTransform>().localScale = Vector3.one * scale;
		}
	}

	public void Update()
	{
	}

	public void SetPlayerLevel(int lv)
	{
		if (lv >= 100)
		{
			objDigit0.SetActive(true);
			objDigit1.SetActive(true);
			objDigit2.SetActive(true);
		}
		else if (10 <= lv && lv <= 99)
		{
			objDigit0.SetActive(true);
			objDigit1.SetActive(true);
			objDigit2.SetActive(false);
		}
		else
		{
			objDigit0.SetActive(true);
			objDigit1.SetActive(false);
			objDigit2.SetActive(false);
		}
		
		// Negative levels show as 0. Image i gets the i-th digit counted from the ones place, so
		// 47 puts 7 in image 0 and 4 in image 1. numSprites is indexed by digit value 0 to 9.
		int score = Mathf.Max(0, lv);
		for (int i = 0; i < uiImageScoreDigits.Length; ++i)
		{
			// 1の位から順に桁だけ取り出す
			int digit = score % 10;
			// Once the number runs out, higher images keep their old sprite unless drawZero is
			// set. Image 0 always gets a sprite, so a level of 0 still shows 0.
			if (digit == 0 && !drawZero && score == 0 && i > 0) // 0は描画しない場合
			{
				score /= 10;
				continue;
			}
			
			// 対応するスプライトに差し替え
			uiImageScoreDigits[i].sprite = numSprites[digit];
			
			// 表示が終わったので桁を減らす
			score /= 10;
		}
	}
}
