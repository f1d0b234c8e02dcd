/*
 * Drives a UI mask wipe by writing fadeVal, from 0 to 1, into the _FadeVal property of a
 * per-object copy of the image's material, with an optional second, reverse material. Awake copies
 * the materials and applies the value. Update reapplies it whenever fadeVal or reverse has changed
 * since the last apply, so callers can simply set the fields. ExecuteInEditMode makes it run in
 * the editor too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIFadeMaskController : MonoBehaviour
{

	//外部公開必要なコンポーネント
	public Image image;
	public Mask mask;
	//フェード用の制御値
	[Range(0.0f,1.0f)]
	[SerializeField]
	public  float fadeVal;

	private float _prevFadeVal = 0.0f;

	//オリジナルMaterial保持用
	[SerializeField]
	private Material _matelial;

	//BasicとReverse両方使うか
	public 	bool outOfRevers;

	//逆方向のフラグ参照
	public bool reverse;

	//最後の切り替え用－逆方向に切り替わっていれば再代入を行う。
	private bool _prevReverse;

	//Reverse用Material
	[SerializeField]
	private Material _matelial_Reverse;




	void Awake()
	{
		if(image == null){ 
			image = this.GetComponent<Image>();
		}
		if(mask == null){ 
			mask = this.GetComponent<Mask>();
		}
		// The assigned materials are replaced with copies, so _FadeVal writes change only this
		// image and not the material asset it came from.
		_matelial = image.material;
		ReplaceMaterial();
		MaskUpdate();
		_prevFadeVal = fadeVal;
		if (outOfRevers) {
			_prevReverse = reverse;
		}
	}

	void Update()
	{
		if (fadeVal != _prevFadeVal) {	
			MaskUpdate();
		}
		if (outOfRevers) {
			if (reverse != _prevReverse) {
				ReversChageMaterial ();
			}
		}
	}

	/// <summary>
	/// Materialを複製したものに置き換える
	/// </summary>
	private void ReplaceMaterial() {
		//元のMaterialをコピーしたMaterialに入れ替える
		Material newBasicMat = new Material (_matelial.shader);
		newBasicMat.CopyPropertiesFromMaterial (_matelial);
		newBasicMat.name = _matelial.name + "_COPY";
		if (!reverse) {
			image.material = _matelial = newBasicMat;
		}
		else {
			_matelial = newBasicMat;
		}

		//Reverse使用時、こちらも入れ替える
		if (outOfRevers && _matelial_Reverse!=null) {
			Material newReverceMat = new Material (_matelial_Reverse.shader);
			newReverceMat.CopyPropertiesFromMaterial (_matelial_Reverse);
			newReverceMat.name = _matelial_Reverse.name + "_COPY";
			if (reverse) {
				image.material = _matelial_Reverse = newReverceMat;
			}
			else {
				_matelial_Reverse = newReverceMat;
			}
		} else {
			// Without a reverse material, reversing is turned off, so Update never switches
			// materials.
			outOfRevers 	= false;
		}
	}
	/// <summary>
	/// 遷移用の画像更新
	/// </summary>
	public void MaskUpdate() {
		_matelial.SetFloat ("_FadeVal", fadeVal);
		if (reverse)  {
			_matelial_Reverse.SetFloat ("_FadeVal", fadeVal);
		}
		// Switching the Mask off and back on makes it refresh with the new value.
		mask.enabled = false;
		mask.enabled = true;
		_prevFadeVal = fadeVal;
	}

	public void ReversChageMaterial()
	{
		if (reverse) {
			image.material = _matelial_Reverse;
		} else {
			image.material = _matelial;
		}
		_prevReverse = reverse;
	}

	/// <summary>
	/// フェードの切り替えをここで行う
	/// </summary>
	/// <param name="_val">Value.</param>
	public void ChangeFadeVal(float _val){
		fadeVal  = _val;
	}

}
