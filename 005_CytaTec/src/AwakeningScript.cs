/*
 * Plays a gacha reveal in sequence: it spins a magic circle, shows one batch of meteors for each
 * entry in ballColorList, and shakes the camera on request. Run resets all state and starts
 * FirstWaiting, which waits firstDelay and then starts ShowBalls. ShowBalls starts itself again
 * for each entry and calls the Set callback once the list runs out. Frame work goes through the
 * UpdateAction delegate, which LateUpdate calls each frame. The rotation runs from Run onward, and
 * the CamShake methods add or remove shake steps on the same delegate. OnEnable and OnDisable
 * start and stop the looping circle sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AwakeningScript : MonoBehaviour
{
    //----------------------------------------------------------------------------
    public Transform rotObj;
    //----------------------------------------------------------------------------
    Transform camMain;
    /// <summary>
    /// Camera position taken in Run; each shake offset is added to it, so a shake ends where the
    /// camera stood at Run.
    /// </summary>
    Vector3 camMainPos;
    [SerializeField]
    int camshakeCnt = 5;
    [SerializeField]
    Vector3 camShakeAmount;
    int camshakeAddedCnt = 0;
    [SerializeField]
    float camShakingSpeed = 0;
    /// <summary>
    /// Progress from 0 to 1 between two shake points; while camShakingSpeed is 0 it never grows and
    /// the shake stays on its first segment.
    /// </summary>
    float camShakingLerpValue = 0;
    public Vector3[] camShakeAmountArray0;
    public Vector3[] camShakeAmountArray1;
    int camShakeAmountArrayCnt00 = 0;
    int camShakeAmountArrayCnt11 = 0;
    //----------------------------------------------------------------------------
    System.Action UpdateAction;
    public Vector3 ballMoveUpSpeed = new Vector3(0, 3, 0);
    //----------------------------------------------------------------------------
    Transform ballChild;
    public Transform meteors;

    /// <summary>
    /// Index into ballColorList of the next batch to reveal.
    /// </summary>
    int getYouCnt = 0;

    public SpellImageScript spell;

    //----------------------------------------------------------------------------
    public Transform objCharacter;
    System.Action _onStop;
    public System.Action onCharacterShow;
    public System.Action<int> onCharacterCreate;
    //----------------------------------------------------------------------------
    public List<int> ballColorList = new List<int>();
    //----------------------------------------------------------------------------
    public float firstDelay = 0.5f;
    public float intervalDelay = 1.5f;
    public float getYouDelay = 5;
    //----------------------------------------------------------------------------
    public void Run()
    {
        gameObject.SetActive(true);
        if (null == camMain)
        {
            // Needs a Camera under this object's parent; the first one found is cached for later
            // Runs.
            camMain = transform.parent.GetComponentInChildren<Camera>().transform;
        }
        camMainPos = camMain.position;

        if (null != objCharacter && 0 < objCharacter.childCount)
        {
            NGUITools.DestroyChildren(objCharacter);
        }

        // With the default camshakeCnt of 5 this gives 10 points for the first shake and 15 for
        // the second.
        camShakeAmountArrayCnt00 = camshakeCnt * 2;
        camShakeAmountArrayCnt11 = camshakeCnt * 3;

        MakeShakeArray(out camShakeAmountArray0, camShakeAmountArrayCnt00);
        MakeShakeArray(out camShakeAmountArray1, camShakeAmountArrayCnt11, 1.3f);

        // Assigning replaces the whole delegate, so any shake still running when Run is called is
        // dropped.
        UpdateAction = Update00;

        getYouCnt = 0;
        for (int i = 0; i < meteors.childCount; i++)
        {
            meteors.GetChild(i).gameObject.SetActive(false);
        }
        meteors.gameObject.SetActive(true);

        // Stops a ShowBalls chain from an earlier Run before a new one starts.
        StopAllCoroutines();

        StartCoroutine(FirstWaiting());
    }

    /// <summary>
    /// Hides the meteors and ends the reveal chain without calling the stop callback; the rotation
    /// and any shake keep running.
    /// </summary>
    public void Stop()
    {
        meteors.gameObject.SetActive(false);
        for (int i = 0; i < meteors.childCount; i++)
        {
            meteors.GetChild(i).gameObject.SetActive(false);
        }
        StopAllCoroutines();
    }

    //----------------------------------------------------------------------------
    public void Set(List<int> gachaList, System.Action stopEvent)
    {
        // A null or empty list keeps the previous ballColorList.
        if (null != gachaList && 0 < gachaList.Count)
        {
            ballColorList = gachaList;
        }
        _onStop = stopEvent;
    }
    //----------------------------------------------------------------------------
    bool _isRun = false;
    AudioSource _audio = null;
    private void OnEnable()
    {
        // Started only once per enable, so calling Run on an object that is already active does
        // not start a second loop.
        if (null == _audio)
        {
            _audio = SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Magiccircle", true, 0f, float.MaxValue, float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f);
        }
        if (_audio != null)
        {
            _audio.loop = true;
        }
    }
    private void OnDisable()
    {
        if (null != _audio)
        {
            _audio.Stop();
        }
        // Cleared so the next OnEnable starts a new sound.
        _audio = null;
    }
    IEnumerator FirstWaiting()
    {
        yield return new WaitForSeconds(firstDelay);
        StartCoroutine(ShowBalls());
    }
    //----------------------------------------------------------------------------
    IEnumerator ShowBalls()
    {
        //初期化
        spell.SetDefault();

        // Each entry gives how many meteor children to show, so meteors needs at least that many
        // children.
        if (getYouCnt < ballColorList.Count)
        {
            int ballKinds = ballColorList[getYouCnt];
            if (null != onCharacterCreate)
            {
                onCharacterCreate(getYouCnt);
            }
            // Meteors appear one by one, intervalDelay apart; for 3, the last one appears 2
            // intervals after the first, with one more interval before getYouDelay starts.
            for (int i = 0; i < ballKinds; i++)
            {
                Transform meteor = meteors.GetChild(i);
                if (meteor != null){
                    meteor.gameObject.SetActive(true);
                    if( i == ballKinds-1 ){
                        // Only the last meteor of the batch signals that the character is shown;
                        // the handler removes itself so a reused meteor does not fire it again.
                        meteor.GetComponent<PathITween>().onComplete = () => {
                            if( null != onCharacterShow ) onCharacterShow();
                            meteor.GetComponent<PathITween>().onComplete = null;
                            SoundManager.PlaySFX("Snd_SE_Eff_Gatcha_Identify", false,0f, float.MaxValue, float.MaxValue, Vector3.zero, null, SoundDuckingSetting.DoNotDuck, 0f, 1f) ;
                        };
                    }
                }

                //演出済みのものを消す
                if (i == 0)
                {
                    // When the batch starts, an earlier character is removed if more than one is
                    // present, leaving the newest.
                    if (null != objCharacter && objCharacter.childCount>1)
                    {
                        Destroy(objCharacter.GetChild(0).gameObject);
                    }
                }

                yield return new WaitForSeconds(intervalDelay);
            }
            getYouCnt++;

            yield return new WaitForSeconds(getYouDelay);

            for (int i = 0; i < ballKinds; i++)
            {
                meteors.GetChild(i).gameObject.SetActive(false);
            }
            // Runs as a new coroutine instead of a loop, so StopAllCoroutines in Stop or Run ends
            // the chain.
            StartCoroutine(ShowBalls());
        }
        else
        {
            if (null != _onStop)
            {
                _onStop();
            }
        }
    }
    //----------------------------------------------------------------------------
    void MakeShakeArray(out Vector3[] array, int arrayCnt, float shakeAmountMul = 1)
    {
        // Fills alternating decaying points that end at zero. For 10 points, loopPoint is 9: index
        // 0 holds the full amount, 1 its negative, 2 seven ninths, 3 its negative, down to 8 at
        // one ninth and 9 at zero.
        array = new Vector3[arrayCnt];
        int loopPoint = 0;
        if (arrayCnt % 2 == 0)
            loopPoint = arrayCnt - 1;
        else
            loopPoint = arrayCnt - 2;

        // i also moves up inside the body, so each pass writes one positive point and its mirror.
        // For an odd count the last slot is never written and stays zero.
        for (int i = 0; i < arrayCnt; i++)
        {
            Vector3 mul = camShakeAmount * (i / (arrayCnt - 1f));
            array[i] = camShakeAmount - mul; i++;
            if (i < loopPoint)
            {
                array[i] = array[i - 1] * -1;
            }
            else
            {
                array[i] = Vector3.zero;
                break;
            }
        }
    }
    //----------------------------------------------------------------------------
    void LateUpdate()
    {
        // Run in LateUpdate so the camera position is set after other scripts' Update this frame.
        if( null != UpdateAction )
        {
            UpdateAction();
        }
    }
    //----------------------------------------------------------------------------
    void Update00()
    {
        // 360/18 degrees per second, one full turn every 18 seconds.
        rotObj.localEulerAngles += new Vector3(0, 0, 360.0f / 18 * Time.deltaTime);
    }
    //----------------------------------------------------------------------------
    public void CamShake()
    {
        UpdateAction -= Update01;
        // Removing first keeps Update01 from being added twice when CamShake is called again.
        UpdateAction += Update01;
        camShakingLerpValue = 0.0f;
        camshakeAddedCnt = 0;
    }
    //----------------------------------------------------------------------------
    public void CamShake1()
    {
        // Ends a running first shake; both shakes share the same counters, which are reset below.
        UpdateAction -= Update01;
        UpdateAction += Update02;
        camShakingLerpValue = 0.0f;
        camshakeAddedCnt = 0;
    }
    //----------------------------------------------------------------------------
    void Update01()
    {
        if (camShakingLerpValue < 1.0f)
        {
            // Moves between point camshakeAddedCnt and the next one, so the counter may go no
            // higher than count minus 2.
            camMain.position = camMainPos + Vector3.Lerp(camShakeAmountArray0[camshakeAddedCnt], camShakeAmountArray0[camshakeAddedCnt + 1], camShakingLerpValue);
            camShakingLerpValue += Time.deltaTime * camShakingSpeed;
        }
        else
        {
            // Ends after the last segment, which runs from count minus 2 to count minus 1.
            if (camshakeAddedCnt < camShakeAmountArrayCnt00 - 2)
            {
                ++camshakeAddedCnt;
                camShakingLerpValue = 0.0f;
            }
            else
                UpdateAction -= Update01;
        }
    }
    //----------------------------------------------------------------------------
    void Update02()
    {
        if (camShakingLerpValue < 1.0f)
        {
            camMain.position = camMainPos + Vector3.Lerp(camShakeAmountArray1[camshakeAddedCnt], camShakeAmountArray1[camshakeAddedCnt + 1], camShakingLerpValue);
            camShakingLerpValue += Time.deltaTime * camShakingSpeed;
        }
        else
        {
            if (camshakeAddedCnt < camShakeAmountArrayCnt11 - 2)
            {
                ++camshakeAddedCnt;
                camShakingLerpValue = 0.0f;
            }
            else
                UpdateAction -= Update02;
        }
    }
}
