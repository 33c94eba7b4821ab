/*
 * Turns a GameObject each LateUpdate, either to face a camera while keeping only its yaw, or to a
 * fixed Euler rotation. Start converts the chosen mode into three flags, and LateUpdate reads them
 * to rotate once or every frame.
 */
using UnityEngine;

public class CustomEffectOption : MonoBehaviour 
{
    public Camera camera;

    public BillboardType billboardType;

    bool billBoardUpdate;

    bool holdRotation;
    public Vector3 rotation = Vector3.zero;

    bool rotateComplete = true;

    public enum BillboardType
    {
        None,
        OnCreate,
        Always,
        HoldOnCreate,
        HoldAlways
    }

    private void Start()
    {
        // Falls back to the main camera, which LookAt needs in the non-hold modes.
        if(camera == null)
        {
            camera = Camera.main;
        }

        switch(billboardType)
        {
            // None keeps rotateComplete true with updates off, so LateUpdate never touches the
            // transform.
            case BillboardType.None:
            default:
                rotateComplete = true;
                billBoardUpdate = false;
                holdRotation = false;
                break;

            case BillboardType.OnCreate:
                rotateComplete = false;
                billBoardUpdate = false;
                holdRotation = false;
                break;

            case BillboardType.Always:
                rotateComplete = false;
                billBoardUpdate = true;
                holdRotation = false;
                break;

            case BillboardType.HoldOnCreate:
                rotateComplete = false;
                billBoardUpdate = false;
                holdRotation = true;
                break;

            case BillboardType.HoldAlways:
                rotateComplete = false;
                billBoardUpdate = true;
                holdRotation = true;
                break;
        }
    }

	public void LateUpdate () 
    {
        if(!rotateComplete || billBoardUpdate)
        {
            if(holdRotation)
            {
                transform.eulerAngles = rotation;
            }
            else
            {
                // The next line zeroes pitch and roll, so (30, 120, 0) becomes (0, 120, 0).
                transform.LookAt(camera.transform);
                transform.eulerAngles = new Vector3(0, transform.eulerAngles.y, 0); //카메라를 바라보면 90도 뒤틀려짐으로 수정
            }
            // The OnCreate modes stop after this first pass, while the Always modes keep rotating
            // through billBoardUpdate.
            rotateComplete = true;
        }
    }
}
