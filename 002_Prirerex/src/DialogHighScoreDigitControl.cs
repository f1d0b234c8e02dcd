/*
 * Draws a whole number as a row of digit images with comma markers. setNumForce sets both the
 * target and the shown value and calls Draw. Draw writes the shown value's digits into the images
 * with the ones digit at index 0, hides images past the target's digit count and picks which
 * commas to show from that count. Reset zeroes the values and timer without redrawing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogHighScoreDigitControl : MonoBehaviour
{
    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    int CountLevel = 0;

    int targetNum = 0;
    int currentNum = 0;
    float timer = 0.0f;

    //--------------------------------------------------------------  
    // Serialize Field  
    //--------------------------------------------------------------
    public Image[] uiImageScoreDigits;
    public Sprite[] numSprites;

    public GameObject objComma1;
    public GameObject objComma2;

    //--------------------------------------------------------------  
    // Function  
    //--------------------------------------------------------------  
    public void Reset()
    {
        // タイマーリセット
        this.timer = 0;

        // ターゲット値
        this.targetNum = 0;
        this.currentNum = 0;
    }

    private void Draw()
    {
        // Negative values are drawn as 0, and digits beyond the image count are dropped.
        // numSprites is indexed by digit, so it needs entries 0 to 9.
        int disp_number = Mathf.Max(0, currentNum);
        for (int ii = 0; ii < uiImageScoreDigits.Length; ii++)
        {
            // 描画スプライト数字を取得
            int number_at_digit = disp_number % 10;

            uiImageScoreDigits[ii].gameObject.SetActive(true);
            uiImageScoreDigits[ii].sprite = numSprites[number_at_digit];
            disp_number /= 10;
        }

        // 桁数の計算
        int digit_number = 1;
        // The digit count comes from targetNum: 12345 divides down to 1 in four steps, giving 5,
        // so images 5 and up are hidden and only the first comma shows.
        int work_number = targetNum;
        while(10 <= work_number)
        {
            work_number /= 10;
            digit_number++;
        }

        // もう使わない桁は消しておきます
        for (int ii = digit_number; ii < uiImageScoreDigits.Length; ii++)
        {
            uiImageScoreDigits[ii].gameObject.SetActive(false);
        }

        // コンマ処理
        if (digit_number <= 3)
        {
            // 1桁 or 2桁 or 3桁
            objComma1.SetActive(false);
            objComma2.SetActive(false);
        }
        else if (4 <= digit_number && digit_number <= 6)
        {
            // 4 or 5 or 6
            objComma1.SetActive(true);
            objComma2.SetActive(false);
        }
        if (7 <= digit_number)
        {
            // 7桁以上
            objComma1.SetActive(true);
            objComma2.SetActive(true);
        }
    }

    public void setNumForce(int num)
    {
        this.targetNum = num;
        this.currentNum = num;

        Draw();
    }
}
