/*
 * Draws a blue wire sphere of radius sphereSize at this object's position as a scene-view gizmo.
 */
using UnityEngine;

namespace PathPoint
{
    public class PathPoint : MonoBehaviour
    {
        public float sphereSize = 0.25f;

        void OnDrawGizmos()
        {

            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, sphereSize);

        }
    }
}
