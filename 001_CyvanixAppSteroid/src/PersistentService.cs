using UnityEngine;

/// <summary>
/// Has no behaviour. The Android storage logic lives in PersistentServiceAndroid.
/// </summary>
public class PersistentService : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
