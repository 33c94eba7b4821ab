// Stand-in for Fast Shadows' FS_ShadowSimple (a blob shadow under an object): nothing is drawn here; it
// keeps the settings it is given.
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
    public float girth = 1f;
    public float shadowHoverHeight = 0.2f;
    public float maxProjectionDistance = 100f;
    public int layerMask = ~0;
}
