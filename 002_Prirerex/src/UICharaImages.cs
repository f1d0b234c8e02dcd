/*
 * Holds large and small character sprites in two Inspector arrays indexed in CharaName order.
 */
using UnityEngine;

public class UICharaImages : MonoBehaviour {

	public enum CharaName{
		ICHIROUTA,
		REI,
		YUKI,
		RIYO,
		KAZAHA,
		SAKI,
		MOHEI,
		NOBUSIGE,
		KURENAI
	}

	[Header("キャラスプライト（L）参照")]
	[SerializeField]
	public Sprite[] charaSpritesL = new Sprite[9]; 

	[SerializeField]
	[Header("キャラスプライト（S）参照")]
	public Sprite[] charaSpritesS = new Sprite[9]; 

	/// <summary>
	/// The enum value is used directly as the index, so both arrays must follow CharaName order; an
	/// int outside the array bounds throws.
	/// </summary>
	public Sprite GetCharaSpriteL(CharaName chara){
		return charaSpritesL[(int)chara];
	}

	public Sprite GetCharaSpriteL(int charaNum){
		return charaSpritesL[charaNum];
	}

	public Sprite GetCharaSpriteS(CharaName chara){
		return charaSpritesS[(int)chara];
	}
	public Sprite GetCharaSpriteS(int charaNum){
		return charaSpritesS[charaNum];
	}

}
