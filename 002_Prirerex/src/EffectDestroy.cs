/*
 * Tints a particle effect and removes it when it finishes. Start gives every child ParticleSystem
 * the startColor and a colour-over-lifetime gradient that keeps that colour while fading alpha
 * from 1 to 0. Update destroys the whole object once the first ParticleSystem found in the
 * hierarchy stops playing.
 */
using UnityEngine;

public class EffectDestroy : MonoBehaviour
{
    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    ParticleSystem[] effects;

    //--------------------------------------------------------------
    // 公開フィールド  
    //--------------------------------------------------------------
    public Color startColor;

	// Use this for initialization
	void Start () 
    {
        effects = this.GetComponentsInChildren<ParticleSystem>();
        for (int ii = 0; ii < effects.Length; ii++)
        {
            if (effects[ii])
            {
                effects[ii].startColor = this.startColor;

                ParticleSystem.ColorOverLifetimeModule colorOverLifetime = effects[ii].colorOverLifetime;
                colorOverLifetime.enabled = true;

                Gradient grad = new Gradient();
                grad.SetKeys(
                    new GradientColorKey[]
                    {
                        new GradientColorKey(this.startColor, 0.0f),
                        new GradientColorKey(this.startColor, 1.0f)
                    },
                    new GradientAlphaKey[]
                    {
                        new GradientAlphaKey(1.0f, 0.0f),
                        new GradientAlphaKey(0.0f, 1.0f)
                    });
                colorOverLifetime.color = new ParticleSystem.MinMaxGradient(grad);
            }
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        // Only the first system returned by GetComponentInChildren, which includes this object's
        // own, decides when to destroy; any others still playing are removed with it.
        if (!this.GetComponentInChildren<ParticleSystem>().isPlaying)
        {
            Destroy(this.gameObject);
        }
	}
}
