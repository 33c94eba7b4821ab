/*
 * Moves this transform along a spline through the path points, once for each time camAni is set.
 * LateUpdate checks the flag every frame and calls CamMove. CamMove clears the flag so the tween
 * starts only once per request, shows cloud, and starts a QuartOut tween that lasts camSpeed
 * seconds. HideCloud waits the same camSpeed, removes the tween, puts the transform on the last
 * point and hides cloud again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CamMove
{
    public class Path : MonoBehaviour
    {
        private AbstractGoTween _tween;

        public bool camAni = false;

        public float camSpeed = 1.5f;

        public Transform[] path;
        public Transform[] lookPath;
        public GameObject lookAtObj;
        public GameObject cloud;
        public GameObject fadePTC;

        void Start()
        {
            transform.position = path[0].position;
        }


        void CamMove()
        {
            //트위인이다. 저 한번만.
            camAni = false;

            cloud.SetActive(true);
            transform.position = path[0].position;

            var paths = new List<Vector3>();
            foreach (var _trans in path)
            {
                // The tween drives localPosition, so each world-space point is converted into the
                // parent's space.
                paths.Add(transform.parent.InverseTransformPoint(_trans.position));
            }

            var gp = new GoSpline(paths);

            _tween = Go.to(transform, camSpeed, new GoTweenConfig().vector3PathProp("localPosition", gp).setEaseType(GoEaseType.QuartOut));

            StartCoroutine(HideCloud());
        }

        IEnumerator HideCloud()
        {
            yield return new WaitForSeconds(camSpeed);

            if (_tween != null)
            {
                Go.removeTween(_tween);
                _tween = null;

                // Snaps exactly onto the final point, because the tween is removed at the time it
                // should end and may stop short.
                transform.position = path[path.Length - 1].position;
            }

            cloud.SetActive(false);
        }

        void LateUpdate()
        {
            if (camAni)
            {
                CamMove();
            }
        }
    }
}
