/*
 * Draws numValue with one digit sprite per slot, where slot 0 is the ones digit, and redraws in
 * Update whenever the value changes. For 305 on five slots, the slots show 5, 0 and 3, and the two
 * upper slots are hidden, or show 0 when displayAllNum is set. Digits beyond the last slot are not
 * drawn.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISpriteNum : MonoBehaviour {

	//数値と描画される桁始点
	public int numValue;
	private int _prevNumVal;

	//数値のUIオブジェクトを桁数分参照
	public GameObject[] arrNums;
	private Image[] _numImage;

	//上位桁を常に表示するか
	public bool displayAllNum;

	//数値表示用のSprite参照
	public Sprite[] numSprites = new Sprite[10];



	void Awake () {
		//画像切り替え用に、参照
		_numImage = new Image[arrNums.Length];
		for (int i = 0; i < arrNums.Length;i++) {
			_numImage [i] = arrNums [i].GetComponent<Image> ();
		}
		_prevNumVal = numValue;
		ChangeDrawNum ();
	}
	

	void Update () {
		//最終操作時点で値に変化があったら描画を更新し、数字を登録
		if (_prevNumVal != numValue) {
			ChangeDrawNum ();
			_prevNumVal = numValue;
		}
	}

	/// <summary>
	/// 描画更新
	/// </summary>
	public void ChangeDrawNum() {

		// Each character is parsed as one digit, so numValue is expected to be non-negative.
		string numText = numValue.ToString ();

		//配列宣言下複数のうち、
		for (int i = 0; i < _numImage.Length; i++) {
			//対象桁以下なら
			if (i < numText.Length) {
				//桁に応じた数値のスプライトを参照
				int useNum = int.Parse(numText [numText.Length-1 - i].ToString());
				_numImage [i].sprite = numSprites [useNum];
				if(!arrNums[i].activeSelf){
					arrNums[i].SetActive(true);
				}
			} else {
				//上位桁を常に表示しないなら
				if (!displayAllNum) {
					//オンなら非アクティブにする
					if(arrNums[i].activeSelf){
						arrNums[i].SetActive(false);
					}
				} else {

					_numImage [i].sprite = numSprites [0];
					if(!arrNums[i].activeSelf){
						arrNums[i].SetActive(true);
					}
				}
			}
		}
	}


}
