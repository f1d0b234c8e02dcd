/*
 * Draws a small number with digit images. SetValue shows the second digit holder only for 10 to
 * 99, then writes the value's digits into uiImageDigits, ones first. When drawZero is false,
 * leading-zero positions above the ones place are skipped and keep whatever sprite they had.
 */
using UnityEngine;
using UnityEngine.UI;

public class DigitControl : MonoBehaviour 
{
    //--------------------------------------------------------------  
    // Serialize Field  
    //--------------------------------------------------------------  
    public bool drawZero;
    public Image[] uiImageDigits;
    public Sprite[] numSprites;
    public GameObject objDigit0;
    public GameObject objDigit1;

	// Use this for initialization
    void Start()
    {
	}	
	// Update is called once per frame
	public void Update()
    {        
	}

    //--------------------------------------------------------------  
    // Function  
    //--------------------------------------------------------------
	public void SetValue(int value)
    {
        if (10 <= value && value <= 99)
        {
            this.objDigit0.SetActive(true);
            this.objDigit1.SetActive(true);
        }
        else
        {
            this.objDigit0.SetActive(true);
            this.objDigit1.SetActive(false);
        }

        int disp_number = Mathf.Max(0, value);        
        for (int ii = 0; ii < uiImageDigits.Length; ii++)
        {
            // 描画スプライト数字を取得
            int number_at_digit = disp_number % 10;
            Debug.Log(string.Format("value:{0} disp_number:{1} number_at_digit:{2}", value, disp_number, number_at_digit));

            // スプライト再指定（drawZero��false,number_at_digit��0の場合は指定しない）
            if ((number_at_digit == 0) && (!drawZero) && (disp_number == 0) && (ii > 0)) { disp_number /= 10; continue; }            
            uiImageDigits[ii].sprite = numSprites[number_at_digit];            
            disp_number /= 10;
        }
	}
}
