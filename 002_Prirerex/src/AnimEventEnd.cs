/*
 * Relays a string tag to two optional listeners, the delegate first and then the Action, and
 * afterward destroys objParent when bDestroy is set.
 */
using System;
using UnityEngine;

public class AnimEventEnd : MonoBehaviour
{
    public delegate void
        _AnimEventEndRecv(string strTag = "");

    public Action<string> endEffect = null;

    public GameObject objParent = null;
    public bool bDestroy = false;

    public _AnimEventEndRecv funcAnimEventEndRecv;

    public void AnimEventEndRecv(string strTag)
    {
        Debug.Log("AnimEventEndRecv:" + strTag);
        if (funcAnimEventEndRecv != null)
        {
            funcAnimEventEndRecv(strTag);
        }
        if (endEffect != null)
        {
            endEffect(strTag);
        }
        // Destroying last lets both callbacks run while objParent still exists.
        if (bDestroy && objParent != null)
        {
            GameObject.Destroy(objParent);
        }
    }
}
