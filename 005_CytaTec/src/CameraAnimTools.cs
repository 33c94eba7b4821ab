/*
 * Drives a free camera for authoring camera animations. Keys, held buttons, a front/back slider
 * and touch drags move and rotate the target camera in LateUpdate, except while the timeline
 * animator is playing it. On enable it loads or creates the anim file and passes it and the camera
 * to the snapshot and timeline editors. On disable it restores the first camera state and turns
 * the director camera's play event off again. Each frame the position, rotation, FOV and current
 * snapshot labels are rewritten only when their values changed since the previous frame.
 */
using System.IO;
using UnityEngine;

public class CameraAnimTools : EvriViaUI
{
	/// <summary>
	/// Units per second for every translation in _MoveCamera, tripled while Shift is held.
	/// </summary>
	public const float			kMovementSpeed			= 6.0f;

	public Camera				targetCamera			= null;
	public UILabel				cameraSnapshotLabel		= null;
	public UILabel				cameraPositionLabel		= null;
	public UILabel				cameraRotationLabel		= null;
	public UILabel				cameraFOVLabel			= null;
	public UISlider				frontBackMoveSlider		= null;
	public UISlider				fovSlider				= null;
	public UILabel				fileNameLabel			= null;
	public CameraAnimSnapshotEditor	snapshotEditor			= null;
	public CameraAnimTimelineEditor	timelineEditor			= null;
	
	private CameraAnimFile		_file					= null;
	private Transform			_targetCameraTf			= null;
	private bool				_moveLeft				= false;
	private bool				_moveRight				= false;
	private bool				_moveTop				= false;
	private bool				_moveBottom				= false;
	private bool				_moveFrontOrBack		= false;
	private const int			kNoTouch				= int.MinValue;
	private int					_rotationXYTouchId		= kNoTouch;
	private int					_rotationZTouchId		= kNoTouch;
	
	private Vector3				_prevRotationXYTouchPos	= Vector3.zero;
	private Vector3				_rotationZCenterPos		= Vector3.zero;
	private Vector3				_prevRotationZTouchPos	= Vector3.zero;
	private CameraAnimSnapshot	_prevSnapshot			= null;
	
	/// <summary>
	/// Scratch snapshot holding the camera state captured at the end of the previous
	/// _RefreshCameraState, used to decide whether labels need rewriting.
	/// </summary>
	private CameraAnimSnapshot	_snapshotForCameraStateUI = new CameraAnimSnapshot(-5, "state");
	
	public	CameraAnimFile		file	{	get { return this._file; }
												set
												{
													// Null and the current file are ignored. A new file
													// goes to both editors, and its name is shown with a
													// .txt extension.
													if ( value != null && this._file != value )
													{
														this._file = value;
														
														if ( snapshotEditor != null ) { snapshotEditor.file = this.file; }
														if ( timelineEditor != null ) { timelineEditor.file = this.file; }
														
														if ( this.fileNameLabel != null ) { this.fileNameLabel.text = Path.ChangeExtension(this._file.fileName, ".txt"); }
													}
												}	}
	public	bool				isMoving		{	get { return this._moveLeft || this._moveRight || this._moveTop || this._moveBottom || this._moveFrontOrBack; }	}
	/// <summary>
	/// A touch id of kNoTouch means no touch is held.
	/// </summary>
	public	bool				isRotating		{	get { return this._rotationXYTouchId != kNoTouch || this._rotationZTouchId != kNoTouch; }	}
	
	public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }
	
	public void Start()
	{
		this._RefreshCameraState();
	}
	
	public void OnEnable()
	{
		if ( this._file == null )
		{
			// Loads the anim file from the application directory. If that yields nothing, a new
			// empty one is created and saved at once.
			this._file = CameraAnimFileManager.Load("anim", CameraAnimFile.Directory.Application);
			
			if ( this._file == null )
			{
				this._file = new CameraAnimFile("anim", CameraAnimFile.Directory.Application, null, null);
				CameraAnimFileManager.Save(_file);
			}
		}
 
		var director = GameObject.FindObjectOfType<EvriViaDirectorCamera>();
		// Switched back off in OnDisable.
		if ( director != null ) { director.SetPlayEvent(true); }
		if ( targetCamera == null ) { targetCamera = Camera.main; }
		
		if ( targetCamera == null ) { Debug.LogError("CameraAnimTools.Start() : Failed to initialize the target camera. The camera is null."); }
		else
		{
			this._targetCameraTf = targetCamera.transform;
			// The slider covers FOV 0..140, matching ChangeFOV's * 140, so a 60 degree camera sets
			// it to about 0.43.
			this.fovSlider.value = targetCamera.fieldOfView * 0.00714285f;
		}
		
		if ( snapshotEditor != null )
		{
			snapshotEditor.file = this.file;
			snapshotEditor.targetCamera = targetCamera;
		}
		
		if ( this.timelineEditor != null )
		{
			this.timelineEditor.file = this.file;
		}
	}
	
	public void	OnDisable()
	{
		// Since the first camera state must not be serialized, always revert 
		// it to the first camera state when the camera anim tools are disabled.
		this.RevertToFirstCameraState();
		
		var director = GameObject.FindObjectOfType<EvriViaDirectorCamera>();
		if ( director != null ) { director.SetPlayEvent(false); }
	}
	
	public void	Update()
	{
		this._ProcessKeyInputs();
	}
	
	public void LateUpdate()
	{
		if ( this.targetCamera != null )
		{
			// While an animation plays, manual movement is skipped and the FOV slider follows the
			// animated FOV. The slider is moved only when the two differ by more than 0.01.
			if ( !CameraAnimTimelineAnimator.IsPlaying(targetCamera) )
			{
				this._MoveCamera();
				this._RotateCamera();
			}
			else
			{
				var val = this.targetCamera.fieldOfView * 0.00714285f;
				
				if ( Mathf.Abs(val - this.fovSlider.value) > 0.01f ) { this.fovSlider.value = val; }
			}
		}
		
		this._RefreshCameraState();
	}
	
	private	void	_ProcessKeyInputs()
	{
		if ( Input.GetKeyDown(KeyCode.E) ) { this.PressedMoveTopButton(); }
		else if ( Input.GetKeyUp(KeyCode.E) ) { this.ReleasedMoveTopButton(); }
		
		if ( Input.GetKeyDown(KeyCode.C) ) { this.PressedMoveBottomButton(); }
		else if ( Input.GetKeyUp(KeyCode.C) ) { this.ReleasedMoveBottomButton(); }
		
		if ( Input.GetKeyDown(KeyCode.A) ) { this.PressedMoveLeftButton(); }
		else if ( Input.GetKeyUp(KeyCode.A) ) { this.ReleasedMoveLeftButton(); }
		
		if ( Input.GetKeyDown(KeyCode.D) ) { this.PressedMoveRightButton(); } 
		else if ( Input.GetKeyUp(KeyCode.D) ) { this.ReleasedMoveRightButton(); }
		
		// W and S share one flag: the slider is pushed to 1 for forward or 0 for backward.
		// Releasing either key clears the flag, after which _MoveCamera recentres the slider.
		if ( Input.GetKeyDown(KeyCode.W) )
		{
			this.PressedMoveFrontOrBackSlider();
			this.frontBackMoveSlider.value = 1.0f;
		}
		else if ( Input.GetKeyUp(KeyCode.W) ) { this.ReleasedMoveFrontOrBackSlider(); }
		
		if ( Input.GetKeyDown(KeyCode.S) )
		{
			this.PressedMoveFrontOrBackSlider();
			this.frontBackMoveSlider.value = 0.0f;
		}
		else if ( Input.GetKeyUp(KeyCode.S) ) { this.ReleasedMoveFrontOrBackSlider(); }
		
		// Q and Z roll the camera about its view axis at 180 degrees per second of unscaled time
		// while held. Timescale has no effect, and this runs even during playback.
		if ( this.targetCamera != null )
		{
			if ( Input.GetKey(KeyCode.Q) )
			{
				this._targetCameraTf.localRotation *= Quaternion.AngleAxis(180.0f * Time.unscaledDeltaTime, Vector3.forward);
			}
			
			if ( Input.GetKey(KeyCode.Z) )
			{
				this._targetCameraTf.localRotation *= Quaternion.AngleAxis(-180.0f * Time.unscaledDeltaTime, Vector3.forward);
			}
		}
	}
	
	private	void	_MoveCamera()
	{
		var isFastMode = ((Input.GetKey(KeyCode.LeftShift)) || (Input.GetKey(KeyCode.RightShift)));
		// Movement is per second of unscaled time. At 60 fps each held direction moves 0.1 units
		// per frame, or 0.3 with Shift.
		var n = isFastMode ? 3.0f : 1.0f;
		
		if ( this._moveLeft ) { this._targetCameraTf.Translate(Vector3.left * (Time.unscaledDeltaTime * kMovementSpeed * n), Space.Self); }
		if ( this._moveRight ) { this._targetCameraTf.Translate(Vector3.right * (Time.unscaledDeltaTime * kMovementSpeed * n), Space.Self); }
		if ( this._moveTop ) { this._targetCameraTf.Translate(Vector3.up * (Time.unscaledDeltaTime * kMovementSpeed * n), Space.Self); }
		if ( this._moveBottom ) { this._targetCameraTf.Translate(Vector3.down * (Time.unscaledDeltaTime * kMovementSpeed * n), Space.Self); }
		if ( this._moveFrontOrBack )
		{
			if ( this.frontBackMoveSlider != null )
			{
				// Maps slider 0..1 to a factor of -1..1: 1 moves forward at full speed, 0
				// backward, and 0.5 not at all. While the flag is off the slider is set back to
				// 0.5 every frame.
				var n_ = (this.frontBackMoveSlider.value - 0.5f) * 2;
				this._targetCameraTf.Translate(Vector3.forward * (Time.unscaledDeltaTime * n_ * kMovementSpeed * n), Space.Self);
			}
		}
		else { if ( this.frontBackMoveSlider != null ) { this.frontBackMoveSlider.value = 0.5f; } }
	}
	
	private	void	_RotateCamera()
	{
		if ( this._rotationXYTouchId != kNoTouch )
		{
			var det = UICamera.GetTouch(this._rotationXYTouchId, false);
			var pos = (Vector3) det.pos;
			var mag = (pos - this._prevRotationXYTouchPos).magnitude;
			var axis = new Vector3(this._prevRotationXYTouchPos.y - pos.y, pos.x - this._prevRotationXYTouchPos.x).normalized;
			
			
			
			// Rotates about an axis perpendicular to the drag, scaled so that a drag the length of
			// the screen diagonal turns 720 degrees. A 100 pixel drag on a 1000 pixel diagonal
			// turns 72 degrees.
			this._targetCameraTf.rotation *= Quaternion.AngleAxis(mag / Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) * 720, axis);
			this._prevRotationXYTouchPos = pos;
		}
		
		if ( this._rotationZTouchId != kNoTouch )
		{
			var det = UICamera.GetTouch(this._rotationZTouchId, false);
			var pos = (Vector3) det.pos;
			
			// Roll follows the angle the touch sweeps around the pressed widget's screen centre
			// since the last frame. The sign of the cross product's z picks the direction, and
			// angles of 0.001 degrees or less are skipped.
			var prevPosForNormalize = (this._prevRotationZTouchPos - this._rotationZCenterPos).normalized;
			var posForNormalize = (pos - this._rotationZCenterPos).normalized;
			var angle = Vector3.Angle(posForNormalize, prevPosForNormalize);
			
			if ( angle > 0.001f )
			{
				var cross = Vector3.Cross(posForNormalize, prevPosForNormalize);
				if ( cross.z < 0 ) { angle = -angle; }
				this._targetCameraTf.localRotation *= Quaternion.AngleAxis(angle, Vector3.forward);
			}
			
			this._prevRotationZTouchPos = pos;
		}
	}
	
	private	void	_RefreshCameraState()
	{
		if ( this.targetCamera != null )
		{
			var pos = this._targetCameraTf.position;
			var localPos = this._targetCameraTf.localPosition;
			
			// Each label is rewritten only when its value moved past a small threshold since the
			// last capture. The Capture below then becomes the reference for the next frame.
			if ( (this._snapshotForCameraStateUI.position - this._targetCameraTf.position).sqrMagnitude >= 0.00001f )
			{
				this.cameraPositionLabel.text = string.Format("Pos - ({0:0.0}, {1:0.0}, {2:0.0}) (Local - ({3:0.0}, {4:0.0}, {5:0.0}))",
																											pos.x, pos.y, pos.z, localPos.x, localPos.y, localPos.z);
			}
			
			var angles = this._targetCameraTf.rotation.eulerAngles;
			var localAngles = this._targetCameraTf.localRotation.eulerAngles;
			
			if ( (this._snapshotForCameraStateUI.angles - this._targetCameraTf.localEulerAngles).sqrMagnitude >= 0.000001f )
			{
				this.cameraRotationLabel.text = string.Format("Rot - ({0:0.0}, {1:0.0}, {2:0.0}) (Local - ({3:0.0}, {4:0.0}, {5:0.0}))",
																									angles.x, angles.y, angles.z, localAngles.x, localAngles.y, localAngles.z);
			}
			
			if ( Mathf.Abs(this._snapshotForCameraStateUI.FOV - this.targetCamera.fieldOfView) >= 0.01f )
			{
				this.cameraFOVLabel.text = string.Format("Fov - {0:0.0}", this.targetCamera.fieldOfView);
			}
			
			this._snapshotForCameraStateUI.Capture(targetCamera);
		}
		else
		{
			// Without a camera the labels are reset, but only while a snapshot from an earlier
			// frame is still recorded.
			if ( this._prevSnapshot != null )
			{
				this.cameraPositionLabel.text = "Pos - (0, 0, 0)";
				this.cameraRotationLabel.text = "Rot - (0, 0, 0)";
				this.cameraFOVLabel.text = "Fov - 60";
				this.cameraSnapshotLabel.text = "Current Snapshot : ?";
			}
		}
		
		if ( this.snapshotEditor != null )
		{
			// The snapshot label changes only when the editor's current snapshot is a different
			// object from the previous frame's.
			if ( this._prevSnapshot != this.snapshotEditor.currentSnapshot )
			{
				this.cameraSnapshotLabel.text = string.Format("Current Snapshot : {0}", this.snapshotEditor.currentSnapshot != null ? this.snapshotEditor.currentSnapshot.name : "none");
			}
			
			this._prevSnapshot = this.snapshotEditor.currentSnapshot;
		}
	}
	
	public	void	PressedMoveLeftButton()			{ this._moveLeft			= true; }
	public	void	ReleasedMoveLeftButton()		{ this._moveLeft			= false; }
	public	void	PressedMoveRightButton()		{ this._moveRight			= true; }
	public	void	ReleasedMoveRightButton()		{ this._moveRight			= false; }
	public	void	PressedMoveTopButton()			{ this._moveTop				= true; }
	public	void	ReleasedMoveTopButton()			{ this._moveTop				= false; }
	public	void	PressedMoveBottomButton()		{ this._moveBottom			= true; }
	public	void	ReleasedMoveBottomButton()		{ this._moveBottom			= false; }
	public	void	PressedMoveFrontOrBackSlider()	{ this._moveFrontOrBack		= true; }
	public	void	ReleasedMoveFrontOrBackSlider()	{ this._moveFrontOrBack		= false; }
	
	public	void	PressedRotateCameraXYArea()
	{
		// Remembers which touch started the drag and where, so _RotateCamera follows only that
		// touch. Releasing sets the id back to kNoTouch.
		this._rotationXYTouchId = UICamera.currentTouchID;
		this._prevRotationXYTouchPos = UICamera.currentTouch.pos;
	}
	
	public	void	ReleasedRotateCameraXYArea()
	{
		this._rotationXYTouchId = kNoTouch;
	}
	
	public	void	PressedRotateCameraZArea()
	{
		this._rotationZTouchId = UICamera.currentTouchID;
		this._prevRotationZTouchPos = UICamera.currentTouch.pos;
		// The roll centre is the screen position of the pressed widget, projected through the UI
		// camera.
		this._rotationZCenterPos = UICamera.currentCamera.WorldToScreenPoint(UICamera.currentTouch.pressed.transform.position);
	}
	
	public	void	ReleasedRotateCameraZArea()
	{
		this._rotationZTouchId = kNoTouch;
	}
	
	public	void	ChangeFOV()
	{
		// Inverse of the slider mapping in OnEnable, with the slider value floored at 0.00714285.
		// The left end gives about 1 degree and the right end 140.
		if ( this.targetCamera != null ) { this.targetCamera.fieldOfView = Mathf.Max(0.00714285f, UIProgressBar.current.value) * 140; }
	}
	
	public	void	RevertToFirstCameraState()
	{
		// Does nothing when snapshotEditor is not set.
		if ( this.snapshotEditor != null ) { this.snapshotEditor.SetToSnapshot(this.snapshotEditor.firstCameraStateSnapshot); }
	}
	
	public	void	Focus()
	{
		if ( this._targetCameraTf != null )
		{
			// Turns the camera toward its parent's position, or toward the world origin when it
			// has no parent, keeping its current up direction.
			if ( this._targetCameraTf.parent != null )
			{ this._targetCameraTf.LookAt(this._targetCameraTf.parent, this._targetCameraTf.up); }
			else
			{ this._targetCameraTf.LookAt(Vector3.zero, this._targetCameraTf.up); }
		}
	}
		
	public	void	OpenFile()
	{
		Debug.Log("TODO:OpenFile() in runtime player mode.");
	}
	
	public	void	SaveAsFile()
	{
		Debug.Log("TODO:SaveAsFile() in runtime player mode.");
	}
}
