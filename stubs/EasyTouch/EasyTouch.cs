// Stand-in for EasyTouch (touch and gesture input asset). There is no touch screen here: the gesture events
// fire when something raises them through RaiseEvent (the player or a test), which also keeps the fingers
// down and each finger's picked object for GetTouchCount and GetCurrentPickedObject.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gesture.GetCurrentPickedObject returns whatever object the latest RaiseEvent stored for that
/// finger, and RaiseEvent stores one on every event type, including the touch up, so the object
/// stays after the finger is lifted; EasyTouch itself picks anew under the finger's current
/// position.
/// </summary>
public class Gesture
{
    public int fingerIndex;
    public Vector2 position;
    public Vector2 swipeVector;
    public float twoFingerDistance;
    public GameObject pickedObject;

    public GameObject GetCurrentPickedObject()
    {
        return EasyTouch.GetCurrentPickedObject(fingerIndex);
    }
}

public class EasyTouch : MonoBehaviour
{
    public enum EvtType { On_TouchStart, On_TouchDown, On_TouchUp, On_SimpleTap, On_DragStart, On_Drag, On_DragEnd }

    [Serializable]
    public class ECamera
    {
        public Camera camera;
        public bool guiCamera;

        public ECamera(Camera camera, bool guiCamera) { this.camera = camera; this.guiCamera = guiCamera; }
    }

    static EasyTouch _instance;
    static readonly HashSet<int> _fingersDown = new HashSet<int>();
    static readonly Dictionary<int, GameObject> _picked = new Dictionary<int, GameObject>();

    public static float doubleTapTime = 0.3f;
    public static float stationaryTolerance = 15f;
    public List<ECamera> touchCameras = new List<ECamera>();

    public static event Action<Gesture> On_TouchStart;
    public static event Action<Gesture> On_TouchDown;
    public static event Action<Gesture> On_TouchUp;
    public static event Action<Gesture> On_SimpleTap;
    public static event Action<Gesture> On_DragStart;
    public static event Action<Gesture> On_Drag;
    public static event Action<Gesture> On_DragEnd;

    public static EasyTouch instance
    {
        get
        {
            if (_instance == null) _instance = new GameObject("EasyTouch").AddComponent<EasyTouch>();
            return _instance;
        }
    }

    public static void AddCamera(Camera camera, bool guiCamera = false)
    {
        instance.touchCameras.Add(new ECamera(camera, guiCamera));
    }

    public static int GetTouchCount() { return _fingersDown.Count; }

    public static float GetDoubleTapTime() { return doubleTapTime; }

    public static float GetStationaryTolerance() { return stationaryTolerance; }

    public static GameObject GetCurrentPickedObject(int fingerIndex)
    {
        GameObject picked;
        return _picked.TryGetValue(fingerIndex, out picked) ? picked : null;
    }

    /// <summary>Raises one gesture event; a touch start puts the finger down, a touch up lifts it.</summary>
    public static void RaiseEvent(EvtType type, Gesture gesture)
    {
        if (type == EvtType.On_TouchStart) _fingersDown.Add(gesture.fingerIndex);
        if (type == EvtType.On_TouchUp) _fingersDown.Remove(gesture.fingerIndex);
        _picked[gesture.fingerIndex] = gesture.pickedObject;
        Action<Gesture> handler = null;
        switch (type)
        {
            case EvtType.On_TouchStart: handler = On_TouchStart; break;
            case EvtType.On_TouchDown: handler = On_TouchDown; break;
            case EvtType.On_TouchUp: handler = On_TouchUp; break;
            case EvtType.On_SimpleTap: handler = On_SimpleTap; break;
            case EvtType.On_DragStart: handler = On_DragStart; break;
            case EvtType.On_Drag: handler = On_Drag; break;
            case EvtType.On_DragEnd: handler = On_DragEnd; break;
        }
        if (handler != null) handler(gesture);
    }
}
