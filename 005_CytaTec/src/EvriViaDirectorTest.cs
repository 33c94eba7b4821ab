/*
 * Debug controls for an EvriViaDirector camera. In Update, keys trigger a shake, play the camera
 * animation named main, and nudge the move target sideways or change its target distance. OnGUI
 * draws sliders for the camera angle and animation speed. Start falls back to a director on the
 * same GameObject when the field is unset.
 */
using UnityEngine;
using MiniJSON;
using NUnit.Framework;

/// <summary>
/// Keyboard and slider controls for testing an EvriViaDirector's camera.
/// </summary>
public class EvriViaDirectorTest : MonoBehaviour
{
    public EvriViaDirector director;

    void Start()
    {
        if (director == null)
        {
            director = GetComponent<EvriViaDirector>();
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.S))
        {
            director.Shake(1, 1);
        }

        if (Input.GetKeyDown(KeyCode.P))
        {
            director.PlayCameraAnim("main", 2);
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            // The left and right arrows shift the target one world unit along X. GetKeyDown fires
            // once per press, not every frame while the key is held.
            director.cameraMove.targetPosition -= Vector3.right;
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            director.cameraMove.targetPosition += Vector3.right;
        }

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Up lowers the distance by one and down raises it; no bound is applied here.
            director.cameraMove.targetDistance--;
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            director.cameraMove.targetDistance++;
        }
    }

    void OnGUI()
    {
        var cam = director.cameraMove;

        GUI.Label(new Rect(20, 20, 60, 20), "AngleX");
        GUI.Label(new Rect(20, 50, 60, 20), "AngleY");

        // The sliders are seeded from the current angle on every pass, so they also follow changes
        // made elsewhere.
        var curAngleX = GUI.HorizontalSlider(new Rect(90, 20, 200, 20), cam.angle.x, 0f, 360f,
                                GUI.skin.horizontalSlider, GUI.skin.horizontalSliderThumb);
        var curAngleY = GUI.HorizontalSlider(new Rect(90, 50, 200, 20), cam.angle.y, 0f, 360f,
                                GUI.skin.horizontalSlider, GUI.skin.horizontalSliderThumb);
        
        // SetAngle is called only when a slider actually moved, so an untouched GUI doesn't write
        // the angle on every OnGUI pass.
        if (cam.angle.x != curAngleX || cam.angle.y != curAngleY)
        {
            var curAngle = new Vector3(curAngleX, curAngleY);
            cam.SetAngle(curAngle, true);
        }

        GUI.Label(new Rect(20, 120, 80, 20), "AnimationSpeed");
        var animationSpeed = GUI.HorizontalSlider(new Rect(110, 120, 160, 20), cam.animationSpeed, 0f, 10f,
                                GUI.skin.horizontalSlider, GUI.skin.horizontalSliderThumb);
        // Shows the speed with one decimal, for example 2.5x.
        GUI.Label(new Rect(280, 120, 50, 20), string.Format("{0:0.0}x", animationSpeed));

        if (cam.animationSpeed != animationSpeed)
        {
            cam.animationSpeed = animationSpeed;
        }
    }
}
