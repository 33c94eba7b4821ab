/*
 * A Unity component whose Start and Update callbacks have empty bodies.
 */
using UnityEngine;

namespace CamMove
{
    public class CamMove : MonoBehaviour
    {

        void Start()
        {

        }

        void Update()
        {
        }
    }
}
