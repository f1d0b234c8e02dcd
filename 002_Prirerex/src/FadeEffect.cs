/*
 * Fades every SpriteRenderer under this object in or out. FadeIn and FadeOut start an iTween value
 * tween over the set time, from 0 to 1 or from 1 to 0. iTween calls SetValue by name with each
 * step's alpha.
 */
using UnityEngine;

public class FadeEffect : MonoBehaviour {

    //--------------------------------------------------------------
    // Private member  
    //--------------------------------------------------------------
    SpriteRenderer[] sprites;

    //--------------------------------------------------------------  
    // 公開フィールド  
    //--------------------------------------------------------------    
    public float FadeInTime = 1;    // フェードイン時間
    public float FadeOutTime = 1;   // フェードアウト時間

	// Use this for initialization
	void Start () 
    {

	}

    //---------------------
    //  外部通知イベント
    //---------------------
    public void FadeIn()
    {
        iTween.ValueTo(this.gameObject, iTween.Hash(
                                        "from", 0f, 
                                        "to", 1f, 
                                        "time", this.FadeInTime,  
                                        "onupdate", "SetValue"));
    }

    public void FadeOut()
    {
        iTween.ValueTo(this.gameObject, iTween.Hash(
                                        "from", 1f,
                                        "to", 0f,
                                        "time", this.FadeOutTime, 
                                        "onupdate", "SetValue"));
    }

    //---------------------
    //   コールバック
    //---------------------
    private void SetValue(float alpha)
    {        
        // Fetched on every step, including inactive children, so renderers added or enabled during
        // a fade are also covered.
        sprites = this.GetComponentsInChildren<SpriteRenderer>(true);

        foreach (SpriteRenderer spr in sprites)
        {
            // Keeps each material's RGB and replaces only alpha; reading .material gives the
            // renderer its own material instance.
            spr.material.color = new Color(
                spr.material.color.r, 
                spr.material.color.g, 
                spr.material.color.b, 
                alpha);                
        }
    }
	

}
