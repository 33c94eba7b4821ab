/*
 * Button handler that hides its own object and sets camAni on the Path component cached from cam
 * in Start, which starts the camera move in the next LateUpdate.
 */
using UnityEngine;

namespace CamMove
{
    public class UI : MonoBehaviour
    {
        public GameObject cam;

        private Path pathCam;

        // Use this for initialization
        void Start()
        {
            pathCam = cam.transform.GetComponent<Path>();
        }

        public void OnClick()
        {
            transform.gameObject.SetActive(false);
            pathCam.camAni = true;
        }
    }
}
