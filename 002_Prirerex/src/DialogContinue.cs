/*
 * Shows the continue prompt with the character's portrait and continue voice. OK and Cancel share
 * one flag, so only the first button pressed runs its callback. The parent view's transition-end
 * callback re-arms the flag.
 */
using UnityEngine;

/// <summary>
/// DialogContinueの管理
/// </summary>
public class DialogContinue : MonoBehaviour
{
	public System.Action onOk;
	public System.Action onCancel;

	[SerializeField]
	private UnityEngine.UI.Button btnOk;

	[SerializeField]
	private UnityEngine.UI.Button btnCancel;

	private bool bInit = false;


	public UnityEngine.UI.Image uiImageChara;
	public UnityEngine.Sprite[] CharaSprites;
	
	/// <summary>
	/// 初期化
	/// </summary>
	int _charaID;
	public void Init(int charaID)
	{
		_charaID = charaID;
		Singleton<SoundManager>.instance.PlayContinueVoice((Block.COLOR_TYPE)_charaID);
		
		if (!bInit) 
		{
			btnOk.onClick.AddListener(() => { ButtonOk(); });
			btnCancel.onClick.AddListener(() => { ButtonCancel();});

			uiViewC.onTransEnd = (bool view) => { btnOK = true; };
			bInit = true;
		}
		
		// IDs 5 to 13 use sprite index ID minus 5; other IDs keep the previous portrait.
		if(charaID == 5){
			uiImageChara.sprite = CharaSprites[0];
		}else if(charaID == 6){
			uiImageChara.sprite = CharaSprites[1];
		}else if(charaID == 7){
			uiImageChara.sprite = CharaSprites[2];
		}else if(charaID == 8){
			uiImageChara.sprite = CharaSprites[3];
		}else if(charaID == 11){
			uiImageChara.sprite = CharaSprites[6];
		}else if(charaID == 9){
			uiImageChara.sprite = CharaSprites[4];
		}else if(charaID == 12){
			uiImageChara.sprite = CharaSprites[7];
		}else if(charaID == 10){
			uiImageChara.sprite = CharaSprites[5];
		}else if(charaID == 13){
			uiImageChara.sprite = CharaSprites[8];
		}
	}
	


    [SerializeField]
    [Header("親UIViewController参��E")]
	private Lobby.UIViewController uiViewC;	

		bool btnOK = true;
	private void ButtonOk()
	{	
		if( btnOK ) {
			Singleton<SoundManager>.instance.PlaySE("se106");
			if (onOk != null) {
				onOk();
			}
			btnOK = false;
		}

	}

	private void ButtonCancel()
	{
		// Checks the same flag as ButtonOk, so Cancel does nothing after OK until the flag is
		// re-armed.
		if( btnOK ) {

			Singleton<SoundManager>.instance.PlaySE("se108");
			if (onCancel != null) {
				onCancel();
			}
			btnOK = false;

		}
	}
}
