/*
 * Spawns effects at blocks: a destroy effect tinted by the block's color type, and a damage effect
 * removed after half a second. Both are offset by -1 on z from the block and can be parented to a
 * given object.
 */
using UnityEngine;

public class VanishEffectControl : MonoBehaviour
{
	#region Public Property

	public GameObject eff_blue;
	public GameObject eff_yellow;
	public GameObject eff_orange;
	public GameObject eff_purple;
	public GameObject eff_green;
	public GameObject eff_cross;

	public GameObject eff_destroy;
	public GameObject eff_damage;

	#endregion

	#region Public Method

	/// <summary>
	/// マスを消滅させるエフェクトを生成
	/// </summary>
	/// <param name="block">消滅させるブロック</param>
	/// <param name="objParent">親に指定するオブジェクト</param>
	public void MasuDestroyEffect(Block block, GameObject objParent = null)
	{
		// CROSS and PLUS share eff_cross and every other type uses eff_destroy. A null prefab in
		// the chosen field skips the effect entirely.
		GameObject targetEffect = null;

		switch (block.GetColorType())
		{
			case Block.COLOR_TYPE.CROSS:
				targetEffect = this.eff_cross;
				break;
			case Block.COLOR_TYPE.PLUS:
				targetEffect = this.eff_cross;
				break;
			default:
				targetEffect = this.eff_destroy;
				break;
		}

		if (targetEffect != null)
		{
			GameObject effect = Instantiate(targetEffect);
			// Each spawned copy gets an EffectDestroy, whose start color is set below.
			EffectDestroy des = effect.AddComponent<EffectDestroy>();

			effect.transform.position = block.transform.position + Vector3.back;

			//親に指定するオブジェクトが指定されていれば、親に指定しておく
			if (objParent != null)
			{
				effect.transform.parent = objParent.transform;
			}

			// RED and any type not listed fall to red, PURPLE uses a custom color, and CROSS and
			// PLUS use white.
			switch (block.GetColorType())
			{
				case Block.COLOR_TYPE.RED:
				default:
					des.startColor = Color.red;
					break;
				case Block.COLOR_TYPE.BLUE:
					des.startColor = Color.blue;
					break;
				case Block.COLOR_TYPE.GREEN:
					des.startColor = Color.green;
					break;
				case Block.COLOR_TYPE.PURPLE:
					des.startColor = new Color(0.819f, 0.0f, 0.490f);
					break;
				case Block.COLOR_TYPE.YELLOW:
					des.startColor = Color.yellow;
					break;
				case Block.COLOR_TYPE.CROSS:
					des.startColor = Color.white;
					break;
				case Block.COLOR_TYPE.PLUS:
					des.startColor = Color.white;
					break;
			}
		}
	}

	/// <summary>
	/// ダメージエフェクト生成
	/// </summary>
	/// <param name="block">エフェクトをアタッチするブロック</param>
	public void DamageEffect(Block block, GameObject objParent = null)
	{
		var effect = Instantiate(eff_damage);
		effect.transform.position = block.transform.position + Vector3.back;

		if (objParent != null)
		{
			effect.transform.parent = objParent.transform;
		}

		var destroyTime = 0.5f;
		// The damage effect is destroyed half a second after it spawns.
		DestroyObject(effect, destroyTime);
	}

	#endregion
}
