/*
 * Receives pointer clicks through Unity's IPointerClickHandler, but both methods only write a
 * fixed log line.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ClickHandler : MonoBehaviour, IPointerClickHandler 
{

	public void OnPointerClick(PointerEventData eventData)
	{
		Debug.Log ("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA" );
	}

	public void AddClickHandler(UnityAction<GameObject> handler)
	{
		Debug.Log ("BBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBBB" );

	}
}
