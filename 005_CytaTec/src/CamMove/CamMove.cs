using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Path;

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
