/*
 * Plays the town intro. The camera is moved along a spline built from the child markers of
 * _pathParent, looking at optionalLookTarget, while _panel fades from opaque to transparent over
 * 0.5 s. When the path ends, TownMgr.IsAppear is cleared. StartAction is the entry point, and
 * pressing Z in Update replays the intro.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaTownAppearCamera : MonoBehaviour
{
    public float _speed = 30f;
    public Transform _pathParent;

    public Vector3 _vTest = Vector3.zero;

    public Transform optionalLookTarget;
    public UIPanel _panel;
    private GoTween _tween;
    private GoTween _tweenPanel;

    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Z))
        {
            this.StartAction();
        }
    }

    public void StartAction()
    {
        this.StartCamera();
        this.StartFadeIn();
    }

    private void StartFadeIn()
    {
        // Forced to fully opaque first so that the fade always runs the whole way to 0.
        this._panel.alpha = 1f;
        if (this._tweenPanel != null)
        {
            this._tweenPanel.destroy();
            _tweenPanel = null;
        }
        GoTweenConfig config = new GoTweenConfig();
        config.floatProp("alpha", 0f, false);
        Go.to(this._panel, 0.5f, config);
    }

    private void StartCamera()
    {
        if (this._tween != null)
        {
            this._tween.destroy();
            this._tween = null;
        }
        // Resets the camera and its parent rig before the path tween starts, so every replay
        // begins from the same pose.
        this.InitPos(this._pathParent.transform.localPosition, true);
        List<Vector3> lsPath = new List<Vector3>();
        Transform tra = null;
        for (int i = 0; i < this._pathParent.childCount; i++)
        {
            // Markers have to be named Cube0 to Cube(n-1) for n children; a missing name makes
            // FindChild return null and tra.position throws.
            tra = this._pathParent.FindChild(string.Format("Cube{0}", i));
            lsPath.Add(tra.position);
        }

        GoSpline spline = new GoSpline(lsPath, false);
        this._tween = Go.to(base.gameObject.transform, spline, _speed, new GoTweenConfig().positionPath(spline, false, GoLookAtType.TargetTransform, this.optionalLookTarget).onComplete(delegate (AbstractGoTween action)
        {
            // Needs a scene object named TownMgr that carries a TownMgr component.
            TownMgr townMgr = GameObject.Find("TownMgr").GetComponent<TownMgr>();
            townMgr.IsAppear = false;
        }));
    }

    /// <summary>
    /// Places the camera at vPos in world space with zero rotation, then moves the parent rig to
    /// _vTest tilted 45 degrees about X, and copies _vTest into TownMgr.CamDrag so the drag
    /// position matches the rig.
    /// </summary>
    private void InitPos(Vector3 vPos, bool isActive)
    {
        Transform tra = null;
        tra = base.gameObject.transform;
        tra.position = vPos;
        tra.localEulerAngles = Vector3.zero;
        tra = base.gameObject.transform.parent;
        tra.localPosition = this._vTest;
        tra.localEulerAngles = Vector3.right * 45f;
        TownMgr townMgr = GameObject.Find("TownMgr").GetComponent<TownMgr>();
        townMgr.CamDrag = this._vTest;
    }
}
