/*
 * Tints every particle system on this object and its children with startColor, fading each
 * particle's alpha from opaque to transparent over its lifetime, then destroys the object once a
 * particle system stops playing.
 */
using UnityEngine;

public class GameMessageEffectDestroy : MonoBehaviour
{
	ParticleSystem[] effects;

	public Color startColor;

	// Use this for initialization
	void Start ()
	{
		effects = GetComponentsInChildren<ParticleSystem> ();
		for(int i=0;i<effects.Length;i++){
			if (effects [i]) {
				effects [i].startColor = startColor;
				var color = effects [i].colorOverLifetime;
				color.enabled  = true;
				var gradient = new Gradient ();
				gradient.SetKeys ( new GradientColorKey[]{ new GradientColorKey (startColor,0f), new GradientColorKey (startColor, 1f) }, 
					new GradientAlphaKey[]{ new GradientAlphaKey (1f, 0f), new GradientAlphaKey (0f, 1f) });
				color.color = new ParticleSystem.MinMaxGradient (gradient);
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{ 
		// Only the first particle system found is checked, so children still playing are destroyed
		// along with it.
		if (!GetComponentInChildren<ParticleSystem> ().isPlaying) {
			Destroy (this.gameObject);
		}
	}
}
