using UnityEngine;

/// <summary>
/// ICameraAnimTimelineAnimatorEventHandler (current version 1.0.3)
/// 
/// This implements Interface for CameraAnimatorTimeline Event handling.
/// Let the GameObject that receives Event from Animatior has this Interface Script.
/// </summary>

public interface ICameraAnimTimelineAnimatorEventHandler {
	
	/// <summary>
	/// Each callback passes the camera and the timeline, so one handler can serve several cameras
	/// at once.
	/// </summary>
	void OnTimelineStartPlaying(Camera targetCamera, CameraAnimTimeline timeline);
	void OnTimelineStopPlaying(Camera targetCamera, CameraAnimTimeline timeline, bool isComplete);
	void OnTimelineAnimationUpdate(Camera targetCamera, CameraAnimTimeline timeline, float progress);
}
