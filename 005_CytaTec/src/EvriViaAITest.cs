/*
 * Sets up a test battle scene and drives a player squad from touch input. Start gives each object
 * in units the same warrior stats and the party myParty, and links it to the cell partition
 * through an EvriViaEntity. It then loads the stage and plays the entry camera, followed 1.5
 * seconds later by the battle camera. A touch-up on a unit orders every active squad member to
 * attack it, and a touch-up elsewhere sends them all to the clamped ground point. Awake fetches
 * the partition and director from this GameObject, Start uses them, and the camera methods read
 * positions that StageLoad fills in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class EvriViaAITest : MonoBehaviour
{
    /// <summary>
    /// Squad members. Start adds EvriViaUnit and EvriViaEntity to any that lack them, and
    /// ShowBattleCamera starts the camera at units[0], so the array must not be empty.
    /// </summary>
    public GameObject[] units;

    // 필드 매니저.
    private EvriViaCellPartition _field;

    // 유닛 이동 지점을 표시하는 파티클.
    private ParticleSystem cursor;

    private EvriViaStageManager _stageManager;
    private EvriViaDirector _gameDirector;
    private List<EvriViaUnit> _myUnits;
    public EvriViaParty myParty = new EvriViaParty("MyParty");
    public EvriViaParty otherParty = new EvriViaParty("OtherParty");
    public GameObject battleStage;

    private AbstractGoTween _camFadeTween;
    /// <summary>
    /// Holds the running battle-camera flow from ShowBattleCamera until its completion handler
    /// removes it from Go and clears this field.
    /// </summary>
    private AbstractGoTween _camMoveTween;

    public EvriViaCellPartition field
    {
        get
        {
            return _field;
        }
    }

    public EvriViaStageManager stageManager
    {
        get
        {
            return _stageManager;
        }
    }

    public EvriViaDirector gameDirector
    {
        get
        {
            return _gameDirector;
        }
    }

    public List<EvriViaUnit> myUnits
    {
        get
        {
            return _myUnits;
        }
    }

	public void Awake () 
    {
        if (_field == null)
        {
            _field = transform.GetComponent<EvriViaCellPartition>();
        }

        if (_gameDirector == null)
        {
            _gameDirector = transform.GetComponent<EvriViaDirector>();
        }
	}

    /// <summary>
    /// Stage name passed to the stage manager: the battleStage object's name when one is set,
    /// otherwise a fixed default.
    /// </summary>
    private string _battleStage;
	public void Start ()
    {
        // The effect prefab is instantiated once. Its auto-destruct script is disabled so the
        // container stays when its particles end, and the first child's ParticleSystem becomes the
        // move cursor reused on every move order.
        GameObject cursorContainer = (GameObject)Instantiate(EvriViaResourceManager.Load<GameObject>("Eff_WhereChoice"));
        if (cursorContainer != null)
        {
            if (cursorContainer.GetComponent<CFX_AutodestructWhenNoChildren>() != null)
            {
                cursorContainer.GetComponent<CFX_AutodestructWhenNoChildren>().enabled = false;
            }

            cursor = cursorContainer.transform.GetChild(0).GetComponent<ParticleSystem>();
        }

        // One stat set, built here, is assigned to every squad member: a warrior with 1000 HP, 20
        // attack power, range 12, attack speed 2 and movement speed 8.
        CytaTec.StatInfoDescriptor stat1 = new CytaTec.StatInfoDescriptor();
        stat1 = new CytaTec.StatInfoDescriptor();
        stat1.id = 100;
        stat1.job = CytaTec.JobType.Warrior;

        CytaTec.StatBuffer sb1 = new CytaTec.StatBuffer();
        sb1 = new CytaTec.StatBuffer();
        sb1[CytaTec.StatType.Strength] = 50f;
        sb1[CytaTec.StatType.Dexterity] = 50f;
        sb1[CytaTec.StatType.Intelligence] = 50f;
        sb1[CytaTec.StatType.HP] = 1000f;
        sb1[CytaTec.StatType.AttackPower] = 20f;
        sb1[CytaTec.StatType.CorrectionMin] = sb1[CytaTec.StatType.CorrectionMax] = 1f;
        sb1[CytaTec.StatType.AttackRange] = 12f;
        sb1[CytaTec.StatType.AttackSpeed] = 2f;
        sb1[CytaTec.StatType.MovementSpeed] = 8f;

        CytaTec.StatInfo sif1 = new CytaTec.StatInfo(stat1, sb1);
        sif1 = new CytaTec.StatInfo(stat1, sb1);

        _myUnits = new List<EvriViaUnit>();
        foreach (GameObject unit in units)
        {
            EvriViaUnit ng1 = unit.GetComponent<EvriViaUnit>();
            if (ng1 == null)
            {
                ng1 = unit.AddComponent<EvriViaUnit>();
            }
            ng1.statInfo = sif1;
            ng1.party = myParty;
            ng1.cachedGameObject.AddComponent<EvriViaUnitDamageEffect>();
            ng1.buryOnDead = false;
            ng1.enablesNavMeshComponent = false;
            field.AddMember(ng1.cachedTransform, 1f);
            _myUnits.Add(ng1);

            EvriViaEntity ge1 = unit.GetComponent<EvriViaEntity>();
            if (ge1 == null)
            {
                ge1 = unit.AddComponent<EvriViaEntity>();
            }
            // Init, called from the entity's Start, needs fieldManager and unit; for an entity
            // added here that Start comes later, so both links are in place when it runs.
            ge1.fieldManager = _field;
            // EvriViaEntity declares its own transform field, which Unity does not fill, so it is
            // set here by hand.
            ge1.transform = unit.transform;
            ge1.unit = ng1;
        }

        // StageLoad runs before the camera coroutine because both camera methods read start and
        // battle positions from _stageManager.
        StageLoad();

        StartCoroutine(_StageEnterActionStart());
	}
	
	public void Update ()
    {
	}

    public void OnEnable()
    {
        // The handler runs on touch-up despite its name; OnDisable removes it again so re-enabling
        // does not subscribe it twice.
        EasyTouch.On_TouchUp += On_TouchDown;
    }

    public void OnDisable()
    {
        EasyTouch.On_TouchUp -= On_TouchDown;
    }

    public void On_TouchDown(Gesture gesture)
    {
        // Only the first finger issues orders.
        if (gesture.fingerIndex != 0)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(gesture.position);
        RaycastHit hit;
        // CharacterCollider와 CrystalCollider 무시.
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, ~((1 << 11) | (1 << 11))))
        {
            GameObject hitObject = hit.collider.gameObject;
            if (hitObject != null)
            {
                EvriViaUnit hitUnit = hitObject.GetComponent<EvriViaUnit>();

                // 적군 유닛을 공격할 경우.
                if (hitUnit != null)
                {
                    // Any EvriViaUnit that is hit counts as a target, including one of this squad.
                    // The tapped unit stops instead of attacking itself, and inactive units
                    // receive no order.
                    for (int i = 0, count = _myUnits.Count; i < count; i++)
                    {
                        EvriViaUnit unit = _myUnits[i];
                        if (unit.cachedGameObject.activeSelf == false)
                        {
                            continue;
                        }

                        if (hitUnit == unit)
                        {
                            unit.Stop(false);
                        }
                        else
                        {
                            unit.Attack(hitUnit);
                        }
                    }

                    return;
                }
            }

            // 유닛 이동.
            Vector3 hitPosition = hit.point;
            // The tapped point is flattened to ground height and then clamped to the field bounds;
            // for a default 26 by 26 field centred at the origin, a hit at (20, 3, 5) becomes (12,
            // 0, 5).
            hitPosition.y = 0;
            if (field != null)
            {
                hitPosition = field.GetMovalbleCoordinate(hitPosition);
            }

            for (int i = 0, count = _myUnits.Count; i < count; i++)
            {
                EvriViaUnit unit = _myUnits[i];
                if (unit.cachedGameObject.activeSelf == false)
                {
                    continue;
                }

                // Every active unit gets the same point; EvriViaEntity.MoveTo swaps it for the
                // centre of an allowed cell when the target cell is blocked.
                unit.entity.MoveTo(hitPosition);
                if (cursor != null)
                {
                    cursor.transform.position = hitPosition;
                    cursor.Stop();
                    cursor.Play();
                }                
            }
        }
    }

    IEnumerator _StageEnterActionStart()
    {
        ShowEnterCamera();
        yield return new WaitForSeconds(1.5f);
        ShowBattleCamera();
    }

    /// <summary>
    /// Creates the stage manager once, loads the stage and returns true. A StageLoadException is
    /// caught and returns false, logging only when Global.useDebugLog is set, while any other
    /// exception propagates. After a successful load, the first AstarPath object found is
    /// deactivated.
    /// </summary>
    public bool StageLoad()
    {
        try
        {
            if (_stageManager == null)
                _stageManager = new EvriViaStageManager();
            if (battleStage != null)
                _battleStage = battleStage.name;
            if (string.IsNullOrEmpty(_battleStage))
                _battleStage = "St_01_HeroTestGateway";

            _stageManager.Load(_battleStage, 1);
        }
        catch (EvriViaStageManager.StageLoadException e)
        {
            if (Global.useDebugLog)
            {
                Debug.LogError("Could not load stage.");
                Debug.LogException(e);
            }

            StringBuilder messageBuffer = new StringBuilder();
            messageBuffer.AppendLine(LocalizationManager.GT_Etc("battle_error_init_data", false));
            messageBuffer.Append(e.Message);

            return false;
        }

        // 길찾기 딕셔너리 용이고 사용하지 않음.
        AstarPath astarPath = FindObjectOfType<AstarPath>();
        astarPath.gameObject.SetActive(false);

        return true;
    }

    /// <summary>
    /// Places the camera at the stage's start position, distance and angle and turns off player
    /// camera control; the main camera's field of view is then set directly from camStartFOV, after
    /// the SetFOV(10) call.
    /// </summary>
    public void ShowEnterCamera()
    {
        _gameDirector.cameraMove.SetTarget(transform, false);
        _gameDirector.cameraMove.enabled = false;
        _gameDirector.cameraMove.SetTargetPos(_stageManager.camStartPos, false);
        _gameDirector.cameraMove.SetFOV(10, true);
        _gameDirector.cameraMove.SetDistance(_stageManager.camStartDist, false);
        _gameDirector.cameraMove.SetAngle(_stageManager.camStartAngle, false);
        _gameDirector.SetCameraMoveEnable(false);
        _gameDirector.cameraMove.aiTest = this;

        if (_gameDirector != null && _stageManager != null)
            _gameDirector.mainCamera.fieldOfView = (float)_stageManager.camStartFOV;
    }

    /// <summary>
    /// Stops any Animation on the main camera and resets its local pose, applies the battle camera
    /// values and re-enables camera control, then starts a tween from above units[0] toward
    /// camBattlePos.
    /// </summary>
    public void ShowBattleCamera()
    {
        Animation animationComponent = _gameDirector.mainCamera.gameObject.GetComponent<Animation>();
        if (animationComponent == null)
        {
            animationComponent = _gameDirector.mainCamera.gameObject.AddComponent<Animation>();
        }
        animationComponent.Stop();
        _gameDirector.mainCamera.transform.localPosition = Vector3.zero;
        _gameDirector.mainCamera.transform.localRotation = Quaternion.identity;
        _gameDirector.cameraMove.SetPlayEvent(false);
        _gameDirector.cameraMove.SetTargetPos(_stageManager.camBattlePos, false);
        _gameDirector.cameraMove.SetFOV(_stageManager.camBattleFOV, true);
        _gameDirector.cameraMove.SetDistance(_stageManager.camBattleDist, false);
        _gameDirector.cameraMove.SetAngle(_stageManager.camBattleAngle, false);
        _gameDirector.cameraMove.SetAngleYSwingRange(20f);
        _gameDirector.SetCameraMoveEnable(true);
        _gameDirector.SetCameraDistance(18f);
        // animationSpeed stays at 10000 only for the setup calls in this method and is set back to
        // 1 before it returns; the tweens run on later frames.
        _gameDirector.cameraMove.animationSpeed = 10000f;

        float startDelay = 0.5f;
        float moveTemp = 1.5f;
        Transform mainUnit = units[0].transform;
        if (mainUnit != null)
        {
            Vector3 startPos = mainUnit.position;
            startPos.y = _stageManager.camBattlePos.y;
            _gameDirector.cameraMove.SetTargetPos(startPos, false);
        
            Vector3 endPos = _stageManager.camBattlePos;
            Vector3 movement = endPos - startPos;
            float speed = 8f;
            // Travel is capped at speed times moveTemp, 8 × 1.5 = 12 units. With startPos (0, 5,
            // 0) and camBattlePos (0, 5, 20), the end becomes (0, 5, 12) and onlyMoveTime is 1.5
            // s, while a 6-unit gap keeps its end and takes 0.75 s.
            if (movement.magnitude >= moveTemp * speed)
            {
                endPos = startPos + movement.normalized * speed * moveTemp;
            }
            float onlyMoveTime = Vector3.Distance(startPos, endPos) / speed;
        
            GoTweenConfig moveConfig = new GoTweenConfig();
            moveConfig.vector3Prop("position", endPos, false);
            moveConfig.setEaseType(GoEaseType.QuadInOut);
            GoTween moveTween = new GoTween(_gameDirector.cameraMove, onlyMoveTime, moveConfig);
        
            GoTweenConfig moveConfig2 = new GoTweenConfig();
            moveConfig2.floatProp("distance", _stageManager.camBattleDist, false);
            moveConfig2.setEaseType(GoEaseType.QuadInOut);
            GoTween moveTween2 = new GoTween(_gameDirector.cameraMove, 1f, moveConfig2);

            // The flow runs the move at time 0 and the 1-second distance tween from 0.5 s. When
            // both finish, the handler removes the flow from Go and clears _camMoveTween, which is
            // assigned right after play.
            GoTweenFlow flowTween = new GoTweenFlow();
            flowTween.insert(0, moveTween);
            flowTween.insert(startDelay, moveTween2);
            flowTween.setOnCompleteHandler((tweenComplete) =>
            {
                Go.removeTween(_camMoveTween);
                _camMoveTween = null;
            });
            flowTween.play();
            _camMoveTween = flowTween;
        }

        _gameDirector.cameraMove.animationSpeed = 1f;
    }

    /// <summary>
    /// Debug buttons along the top edge replay the battle or entry shot, or rebuild the partition
    /// grid with Init.
    /// </summary>
    private void OnGUI()
    {
        if(GUI.Button(new Rect(5, 5, 200, 50), "Battle"))
        {
            ShowBattleCamera();
        }
        if (GUI.Button(new Rect(205, 5, 200, 50), "Enter"))
        {
            ShowEnterCamera();
        }
        if (GUI.Button(new Rect(405, 5, 200, 50), "Reset"))
        {
            _field.Init();
        }
    }
}
