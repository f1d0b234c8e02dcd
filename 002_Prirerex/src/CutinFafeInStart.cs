/*
 * Keeps child sprites hidden briefly whenever the object is enabled. It sets their alpha to 0,
 * then restores it to 1 after about 0.033 s, and sets alpha to 0 again on disable so the next
 * enable starts hidden. The renderer list is gathered only on the first enable.
 */
using UnityEngine;
using System.Collections;

public class CutinFafeInStart : MonoBehaviour 
{
	private SpriteRenderer[] sprites = null;

	public void OnEnable()
	{
		if(sprites == null) {
			// true includes inactive children. Reading .material gives each renderer its own
			// material instance, so the alpha changes affect only these sprites.
			sprites = GetComponentsInChildren<SpriteRenderer>(true);
			foreach(SpriteRenderer data in sprites) {
				data.material.color = new Color(data.material.color.r, data.material.color.g, data.material.color.b, 0.0f);
			}
		}
		StartCoroutine ("AlphaRecover");
	}

	public void OnDisable()
	{
		// Relies on sprites having been filled by an earlier OnEnable.
		foreach(SpriteRenderer data in sprites) {
			data.material.color = new Color(data.material.color.r, data.material.color.g, data.material.color.b, 0.0f);
		}
	}

	IEnumerator AlphaRecover()
	{
		// A delay of about one frame at 30 fps before the sprites become fully opaque.
		yield return new WaitForSeconds (0.0333f);
		foreach(SpriteRenderer data in sprites) {
			data.material.color = new Color(data.material.color.r, data.material.color.g, data.material.color.b, 1.0f);
		}
	}
}
