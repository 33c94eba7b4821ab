// Stand-in for Cartoon FX's CFX_AutodestructWhenNoChildren: destroys its object once it has no children
// left (while enabled).
using UnityEngine;

public class CFX_AutodestructWhenNoChildren : MonoBehaviour
{
    void Update()
    {
        if (transform.childCount == 0) Destroy(gameObject);
    }
}
