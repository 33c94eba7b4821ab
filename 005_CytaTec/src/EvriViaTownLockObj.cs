/*
 * On Start, loads the Town_lock01 prefab and adds one copy as a child of each _goParent entry.
 * Each copy is renamed and given a flat 6 x 0.1 x 6 BoxCollider, which is created when the prefab
 * lacks one.
 */
using UnityEngine;

public class EvriViaTownLockObj : MonoBehaviour
{
    public GameObject[] _goParent;

    private void Start()
    {
        this.Init();
    }

    private void Init()
    {
        GameObject goChild = EvriViaResourceManager.Load("Town/Common:Town_lock01") as GameObject;
        Vector3 vSize = new Vector3(6f, 0.1f, 6f);
        for (int i = 0; i < this._goParent.Length; i++)
        {
            GameObject go = NGUITools.AddChild(this._goParent[i], goChild);
            go.name = "Props_Lock01";
            BoxCollider bc = go.GetComponent<BoxCollider>();
            if (bc == null)
            {
                bc = go.AddComponent<BoxCollider>();
            }
            // The centre is raised by half the height, 0.1 / 2 = 0.05, so the bottom of the box
            // sits at the child's origin.
            bc.center = Vector3.up * vSize.y / 2;
            bc.size = vSize;
        }
    }
}
