/*
 * Shows the target object only while this NGUI widget is hovered or pressed, and hides it at
 * start. If no target is assigned by Awake, nothing is wired.
 */
using UnityEngine;

public class TextureButton : MonoBehaviour
{
    public GameObject target;
	// Use this for initialization
	void Awake ()
    {
        if (null != target)
        {
            NGUITools.SetActive(target, false);

            UIEventListener comp = UIEventListener.Get(gameObject);
            comp.onHover += delegate(GameObject go, bool flag) {
                NGUITools.SetActive(target, flag);
            };
            comp.onPress += delegate(GameObject go, bool flag) {
                NGUITools.SetActive(target, flag);
            };
        }
    }
}
