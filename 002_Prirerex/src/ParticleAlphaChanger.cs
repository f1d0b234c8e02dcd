/*
 * Scales the alpha of each live particle by mulAlpha while keeping the RGB of the start color
 * captured in Start, and reapplies it whenever the multiplier changes or every frame if
 * changeAlways is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleAlphaChanger :MonoBehaviour{

    public ParticleSystem targetParticle;
    public bool changeAlways; //animation 변경등 지속적 체크 할경우 사용
    public float mulAlpha = 1.0f;

    ParticleSystem.Particle[] arrParticles;
    Color _ptStartColor;
    Color _cTemp;
    /// <summary>
    /// Starts at 0, so the default multiplier 1.0 differs and triggers an update on the first
    /// frame.
    /// </summary>
    float _prevAlpha;

    void Start () {
        if (targetParticle == null)
        {
            targetParticle = GetComponent<ParticleSystem>();
        }

        _cTemp = new Color();
        _ptStartColor = targetParticle.startColor;
    }
	
	// Update is called once per frame
	void Update () {
        if (changeAlways || _prevAlpha != mulAlpha)
        {
            PtAlphaChange();
        }
	}

    void PtAlphaChange()
    {
        // The buffer is only reallocated when it is smaller than maxParticles, so it is reused
        // across frames.
        if (arrParticles == null || arrParticles.Length < targetParticle.maxParticles)
        {
            arrParticles = new ParticleSystem.Particle[targetParticle.maxParticles];
        }
        int count = targetParticle.GetParticles(arrParticles);

        for (int i = 0;i< count;i++)
        {
            _cTemp.r = _ptStartColor.r;
            _cTemp.g = _ptStartColor.g;
            _cTemp.b = _ptStartColor.b;
            // For example, a start alpha of 0.8 with mulAlpha 0.5 gives 0.4.
            _cTemp.a = _ptStartColor.a * mulAlpha;
            arrParticles[i].startColor = _cTemp;
        }

        targetParticle.SetParticles(arrParticles, count);

        _prevAlpha = mulAlpha;
    }

}
