/*
 * Lets the user spin a tagged model by dragging horizontally, and play a random animation and
 * voice line by tapping it. A press records the time and position, then raycasts through the
 * camera chosen by _camType to pick the model. While the model stays picked, each frame rotates it
 * and its "Toehold" sibling by the drag. On release, a coroutine checks that the press was short
 * and had not moved more than 2 pixels, raycasts again, and crossfades a random clip back to
 * "idle_01". unitId, resolved from the object name, selects the voice.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpinObject : MonoBehaviour {
    public CameraType _camType;
	public string _targetTag;
    private SPIN_OBJECT_TYPE _objType;

    public SPIN_OBJECT_TYPE ObjType
    {
        get
        {
            return _objType;
        }
        set
        {
            _objType = value;
        }
    }
    
    
	private GameObject _spinObject;
	private Transform _spinObjectToehold;

    /// <summary>
    /// Stays true from press until release, or until MoveCheck sees the pointer move.
    /// </summary>
    private bool _isDown = false;
    private float _time = 0f;
    /// <summary>
    /// Longest press, in seconds, that still counts as a tap.
    /// </summary>
    public float _clickTime = 0.5f;

    private Coroutine _routine;
    private string[] _aniName = new string[] { "attack_01", "attack_02", "attack_03", "idle_02", "win"  }; 

    private string[] _soundName = new string[] { "Introduce_00", "Introduce_01", "Battle_Skill_01", "Battle_Win_00", "Scenario_00" };

    private Vector3 _touchPosition = Vector3.zero;
    private Camera _uiCam;
    /// <summary>
    /// Looked up by the path "UI Root/Camera" and cached. A failed lookup is retried on the next
    /// read.
    /// </summary>
    public Camera UiCam
    {
        get
        {
            if (null == _uiCam)
            {
                GameObject root = GameObject.Find("UI Root/Camera");
                if (null != root)
                {
                    _uiCam = root.GetComponent<Camera>();
                }
            }
            return _uiCam;
        }
        set
        {
            _uiCam = value;
        }
    }

	public Camera characterCam;
	public int unitId = 0;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Mouse0))
        {
            _isDown = true;
            _time = Time.realtimeSinceStartup;
			OnClickDown();
        }
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            if (null != _routine)
            {
                StopCoroutine(_routine);
            }
            // The coroutine is started before _isDown is cleared. It runs synchronously up to its
            // first yield, and no yield comes before its checks, so it reads _isDown and
            // _touchPosition as they were at release. Any earlier run is stopped first.
            _routine = StartCoroutine(PlayRandomAnimation());
            _isDown = false;
			OnClickUp();
        }
		UpdateRotateObject();
        if (!_isDown)
            return;

        MoveCheck();
    }

	/// <summary>
	/// A preset unitId above zero is kept. Otherwise the part of the name before "(" is matched, so
	/// "Hero01(Clone)" gives "Hero01". The last matching unit wins because the loop does not stop
	/// at a match.
	/// </summary>
	void Start() {
		if (unitId > 0) {
			return;
		}

		string name = gameObject.name.Split('(')[0];
		
		GdUnit[] units = DataManager.instance.GdUnitInfo.list;
		foreach (GdUnit unit in units) {
			if (unit.objName.Equals(name)) {
				unitId = unit.id;
			}
		}
	}

    private IEnumerator PlayRandomAnimation()
    {
        if (!_isDown)
            yield break;

        // A release later than _clickTime seconds after the press plays nothing.
        if (_time + _clickTime < Time.realtimeSinceStartup)
            yield break;

        // This raycast picks its camera from _camType, like OnClickDown.
        Camera clickCamera = null;
        if (_camType.Equals(CameraType.MainCamera))
            clickCamera = Camera.main;
        else if (_camType.Equals(CameraType.UICamera))
            clickCamera = UiCam;
        else if (_camType.Equals(CameraType.CharacterCamera))
            clickCamera = characterCam;

        if (null == clickCamera)
            yield break;

        Ray ray = clickCamera.ScreenPointToRay(_touchPosition);
        RaycastHit hit = new RaycastHit();
        GameObject goPick = null;
        if (Physics.Raycast(ray, out hit, 1000))
        {
            if (hit.collider.gameObject.CompareTag(_targetTag))
            {
                goPick = hit.collider.gameObject;
            }
        }

        if (null == goPick)
            yield break;

	    Animation ani = goPick.GetComponent<Animation>(); 
        if (null == ani)
            yield break;
        
        AnimationClip clip = null;
        string aniName = string.Empty;
        // Draws random names until one has a clip on this Animation. The clip plays once, then
        // "idle_01" is queued so the model returns to it.
        while (true)
        {
            aniName = GetAniName();
            clip = ani.GetClip(aniName);
            if (null == clip)
                continue;

            ani[aniName].wrapMode = WrapMode.Once;
            ani.CrossFade(aniName, 0.1f);
            ani.CrossFadeQueued("idle_01", 0.1f);

            // The voice line plays only when the hero info UI is active, or failing that, the shop
            // UI.
            EvriViaUI gameUi = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.HeroInfo);
            if (null == gameUi || !gameUi.isActiveAndEnabled)
            {
                gameUi = EvriViaUIManager.Inst.GetUI(EvriViaUIManager.Kind.Shop);
            }

            if (null != gameUi && gameUi.isActiveAndEnabled)
            {
                SoundManager.StopSFX();
				GlobalFunc.PlayVoice(unitId, _soundName[Random.Range(0, _soundName.Length)]);
            }
            break;
        }

	    yield break;
    }

    private string GetAniName()
    {
       return _aniName[Random.Range(0, _aniName.Length)];
    }
    
    void MoveCheck()
    {
        Vector3 curPos = Input.mousePosition;
        if (Input.touchCount > 0)
        {
            curPos = Input.GetTouch(0).position;
        }

        // While a model is picked, UpdateRotateObject refreshes _touchPosition each frame, so this
        // measures the pointer's step since that update.
        if (Vector3.Distance(curPos, _touchPosition) > 2.0f)
        {
            _isDown = false;
        }
    }

    void OnClickDown()
    {
		_touchPosition = Input.mousePosition;
        if (Input.touchCount > 0)
        {
            _touchPosition = Input.GetTouch(0).position;
        }

        Camera clickCamera = null;
        if (_camType.Equals(CameraType.MainCamera))
        {
            clickCamera = Camera.main;
        }
        else if (_camType.Equals(CameraType.UICamera))
        {
            clickCamera = UiCam;
        }
        else if (_camType.Equals(CameraType.CharacterCamera) && null != characterCam)
		{
			clickCamera = characterCam;
		}

        if (null == clickCamera)
            return;

        RaycastHit hit;
        Ray ray = clickCamera.ScreenPointToRay(_touchPosition);
        if (Physics.Raycast(ray, out hit, 1000))
        {
            if (hit.collider.gameObject.CompareTag(_targetTag))
            {
                _spinObject = hit.collider.gameObject;
            }
        }

        // Expects the picked object to have a parent. The parent's child named "Toehold" is turned
        // along with the object.
        if (null != _spinObject)
        {
            _spinObjectToehold = _spinObject.transform.parent.FindChild("Toehold");
        }
    }
	
    /// <summary>
    /// Clearing _spinObject ends spinning. The zeroed position is overwritten on the next press.
    /// </summary>
    void OnClickUp()
    {
        _spinObject = null;
        _touchPosition = Vector3.zero;
    }
	
	void UpdateRotateObject()
	{
		if(_spinObject == null)
			return;
		
		// Horizontal drag in pixels times 0.7 gives degrees about the local up axis. For example,
		// moving 10 pixels left turns the model +7 degrees.
		float turnSpeed = 0;
		turnSpeed = _touchPosition.x - Input.mousePosition.x;
		turnSpeed *= 0.7f;
		
		_spinObject.transform.Rotate(Vector3.up * turnSpeed);
		_touchPosition = Input.mousePosition;
		if(_spinObjectToehold != null)
			_spinObjectToehold.transform.Rotate(Vector3.up * turnSpeed);
	}
}
