/*
 * Shows a character's level-up dialog. Init plays that character's voice, picks the portrait,
 * reads its current level from DataBase and writes that level into a child DialogDigitControl. OK
 * runs onOk once per showing, re-armed by the parent view's transition-end callback.
 */
using UnityEngine;

/// <summary>
/// DialogCharaLevelUpの管理
/// </summary>
public class DialogCharaLevelUp : MonoBehaviour
{
	public System.Action onOk;

	[SerializeField]
	private UnityEngine.UI.Button btnOk;
	
	private bool bInit = false;

	public UnityEngine.UI.Image uiImageChara;
	public UnityEngine.Sprite[] CharaSprites;

	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(Block.COLOR_TYPE charaID)
	{
		Singleton<SoundManager>.instance.PlayAoriVoice(charaID, 3);
		
		// Handlers are attached once, and later Init calls reuse them.
		if (!bInit) 
		{
			btnOk.onClick.AddListener(() => { ButtonOk(); });
			
			uiViewC.onTransEnd = (bool view) => { btnOK = true; };
			bInit = true;
		}

		// Stays 0 for CHAR_101 and any unmatched type; both also keep the previous sprite.
		int lv = 0;
		if(charaID == Block.COLOR_TYPE.CHAR_101){
		}else if(charaID == Block.COLOR_TYPE.CHAR_102){
			uiImageChara.sprite = CharaSprites[1];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_102 );
		}
		else if(charaID == Block.COLOR_TYPE.CHAR_103){
			uiImageChara.sprite = CharaSprites[2];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_103 );
		}
		else if(charaID == Block.COLOR_TYPE.CHAR_104){
			uiImageChara.sprite = CharaSprites[3];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_104 );
		}
		else if(charaID == Block.COLOR_TYPE.CHAR_121){
			uiImageChara.sprite = CharaSprites[6];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_121 );
		}
		else if(charaID == Block.COLOR_TYPE.CHAR_105){
			uiImageChara.sprite = CharaSprites[4];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_105 );
		}
		else if(charaID == Block.COLOR_TYPE.CHAR_122){
			uiImageChara.sprite = CharaSprites[7];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_122 );
		}
		else if(charaID == Block.COLOR_TYPE.CHAR_106){
			uiImageChara.sprite = CharaSprites[5];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_106 );
		}
		else if(charaID == Block.COLOR_TYPE.CHAR_123){
			uiImageChara.sprite = CharaSprites[8];
			lv = DataBase.Instance.GetCharaLevel( (int)Block.COLOR_TYPE.CHAR_123 );
		}
		
		// Needs a DialogDigitControl on this object or a child. setNumForce shows the level
		// immediately.
		DialogDigitControl _digit = GetComponentInChildren<DialogDigitControl>();
		_digit.setNumForce( lv );
	}

    [SerializeField]
    [Header("親UIViewController参��E")]
	private Lobby.UIViewController uiViewC;	

		bool btnOK = true;
	private void ButtonOk()
	{
		// Cleared after the first press, so a second tap before the next transition end doesn't
		// run onOk again.
		if( btnOK ) {
			Singleton<SoundManager>.instance.PlaySE("se107");
			if (onOk != null) {
				onOk();
			}
			btnOK = false;
		}


	}
}
