/*
 * Shows the dialog for a newly obtained character. Init plays that character's voice, sets the
 * message and portrait, and wires the OK button once. ButtonOk runs onOk at most once per showing,
 * because the parent view's transition-end callback is what sets the flag again.
 */
using UnityEngine;

/// <summary>
/// DialogCharaGetの管理
/// </summary>
public class DialogCharaGet : MonoBehaviour
{
	public System.Action onOk;

	[SerializeField]
	private UnityEngine.UI.Button btnOk;

	private bool bInit = false;

	public UnityEngine.UI.Text messageText;
	public UnityEngine.UI.Image uiImageChara;
	public UnityEngine.Sprite[] CharaSprites;

	/// <summary>
	/// 初期化
	/// </summary>
	private int _charaID;
	public void Init(int charaID)
	{
		_charaID = charaID;
		Singleton<SoundManager>.instance.PlayAoriVoice((Block.COLOR_TYPE)_charaID, 2);
		
		// Listeners are attached only on the first Init, so reuse doesn't stack handlers.
		// onTransEnd is assigned, replacing any earlier handler.
		if (!bInit) 
		{
			btnOk.onClick.AddListener(() => { ButtonOk(); });

			uiViewC.onTransEnd = (bool view) => { btnOK = true; };
			bInit = true;
		}
		// IDs 7 to 13 use sprite index ID minus 5, e.g. 11 uses CharaSprites[6]. Any other ID
		// keeps the previous text and sprite.
		if(charaID == 7){
			messageText.text = "有貴姫 を手に入れた！";
			uiImageChara.sprite = CharaSprites[2];
		}else if(charaID == 8){
			messageText.text = "りよ を手に入れた！";
			uiImageChara.sprite = CharaSprites[3];
		}else if(charaID == 11){
			messageText.text = "茂平 を手に入れた！";
			uiImageChara.sprite = CharaSprites[6];
		}else if(charaID == 9){
			messageText.text = "風葉 を手に入れた！";
			uiImageChara.sprite = CharaSprites[4];
		}else if(charaID == 12){
			messageText.text = "信繁 を手に入れた！";
			uiImageChara.sprite = CharaSprites[7];
		}else if(charaID == 10){
			messageText.text = "沙希 を手に入れた！";
			uiImageChara.sprite = CharaSprites[5];
		}else if(charaID == 13){
			messageText.text = "紅 を手に入れた！";
			uiImageChara.sprite = CharaSprites[8];
		}
	}
	

    [SerializeField]
    [Header("親UIViewController参照")]
	private Lobby.UIViewController uiViewC;	

		bool btnOK = true;
	private void ButtonOk()
	{
		if( btnOK ) {
			Singleton<SoundManager>.instance.PlaySE("se107");
			if (onOk != null) {
				onOk();
			}
			btnOK = false;
		}


	}
}
