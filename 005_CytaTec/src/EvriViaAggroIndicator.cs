/*
 * Draws a short-lived arrow from one unit toward the unit it starts attacking, and tints that
 * target to match. Start subscribes to the source unit's tracing event, builds a private copy of
 * the arrow prefab and leaves the component disabled. _OnStartTracing stores the new target,
 * resets time and re-enables the component. LateUpdate then places, colours and stretches the
 * arrow each frame until time reaches 1. A static counter shared by all instances decides when the
 * hidden root object is created and, in OnDestroy, removed.
 */
using System;
using UnityEngine;

public class EvriViaAggroIndicator : MonoBehaviour {

    public EvriViaUnit from;
    public EvriViaUnit target;
    public float time;

    private GameObject _go;
    private Transform _tf;
    private Transform _p1;
    private Transform _p2;
    private Transform _p3;
    private Transform _p4;
    private Material _m1;
    private Material _m2;
    private Material _m3;
    private Material _m4;

    /// <summary>
    /// Shared by all instances: the first Start creates it, and it is destroyed when
    /// _numberOfInstances drops back to 0.
    /// </summary>
    private static Transform _rootTf;
    private static int _numberOfInstances;
    private static GameObject _prefab = null;


    public void Start()
    {
        if(from!=null) {
            from.onStartTracing += _OnStartTracing;
        }
        if(_rootTf==null) {
            GameObject rootGo = new GameObject("_aggro_root");
            rootGo.hideFlags = HideFlags.HideInHierarchy;
            _rootTf = rootGo.transform;
        }
        if(_prefab==null) {
            _prefab = EvriViaResourceManager.Load<GameObject>("Prefabs/Adventure/Eff_Indicator_Aggro");
        }
        ++_numberOfInstances;
        _go = Instantiate(_prefab) as GameObject;
        _tf = _go.transform;
        _p1 = _tf.Find("point1");
        _p2 = _p1.transform.Find("point2");
        _p3 = _p1.transform.Find("point3");
        _p4 = _p1.transform.Find("point4");
        var r1 = _p1.GetComponent<Renderer>();
        var r2 = _p2.GetComponent<Renderer>();
        var r3 = _p3.GetComponent<Renderer>();
        var r4 = _p4.GetComponent<Renderer>();
        // Reading Renderer.material gives each arrow its own material copy, so the colours set in
        // LateUpdate change only this arrow.
        _m1 = r1.material;
        _m2 = r2.material;
        _m3 = r3.material;
        _m4 = r4.material;
        r1.material = _m1;
        r2.material = _m2;
        r3.material = _m3;
        r4.material = _m4;

        // Disabling the component stops LateUpdate until _OnStartTracing turns it back on.
        _SetEnabled(false);
    }

    public void LateUpdate()
    {
        if(from==null || target==null) {
            _SetEnabled(false);
            return;
        }

        _tf.position = from.cachedTransform.position + new Vector3(0, 0.05f, 0);
        Color color = Color.red;
        // Green for the same party, orange when the source's party type is Other, red otherwise.
        if (from.party == target.party) {
            color = Color.green;
        }
        else if (from.party.type == EvriViaParty.Type.Other) {
            color = new Color(1,.5f,0);
        }

        // Alpha pulses between 0.5 and 1. The Lerp factor clamps to 1 while time is at most 0.5,
        // then fades to 0 at time 1; for example, time 0.75 gives a factor of 0.5.
        color.a = Mathf.Sin(time * 30) * 0.25f + 0.75f;
        color.a *= Mathf.Lerp(1, 0, time * 2 - 1);

        _m1.color = _m2.color = _m3.color = _m4.color = color;
        target.ShowHighlight(color);

        var v = target.cachedTransform.position - from.cachedTransform.position;
        var m = v.magnitude;
        // A near-zero vector gives LookRotation no direction, so the arrow is hidden instead.
        if (m < 0.001f) {
            _SetEnabled(false);
            return;
        }

        m = Mathf.Max(1, m);
        _tf.rotation = Quaternion.LookRotation(v / m);

        // Positions are in point1's local space. For m = 6: point2 at 1, point3 at 2, point4 at
        // 4.5, stretched 4 along z.
        if (m >= 3) {
            _p3.gameObject.SetActive(true);
            _p2.localPosition = Vector3.forward;
            _p3.localPosition = Vector3.forward * 2;
            _p4.localPosition = Vector3.forward * (2.5f + (m - 2) * 0.5f);
            _p3.localScale = _p2.localScale = Vector3.one;
            _p4.localScale = new Vector3(1, 1, m-2);
        }
        else {
            // The short case hides point3. For m = 2, point2 sits at 0.875 and point4 at 1.625,
            // both scaled 0.75 along z.
            _p3.gameObject.SetActive(false);
            _p2.localPosition = Vector3.forward * (0.5f + (m - 0.5f) * 0.25f);
            _p4.localPosition = _p2.localPosition + Vector3.forward * (m - 0.5f) * 0.5f;
            _p2.localScale = _p4.localScale = new Vector3(1, 1, (m - 0.5f) * 0.5f);
        }

        time += Time.deltaTime;
        // One second after the last attack trace, the highlight is cleared and the arrow switches
        // itself off.
        if(time>=1) {
            target.HideHighlight();
            _SetEnabled(false);
        }
    }

    public void Cleanup()
    {
        // Clearing from makes the next LateUpdate disable the arrow.
        if(from!=null) {
            from.onStartTracing -= _OnStartTracing;
            from = null;
        }
    }

    public void OnDestroy()
    {
        Cleanup();
        Destroy(_go);

        --_numberOfInstances;
        // The last instance to go removes the shared root.
        if(_numberOfInstances==0 && _rootTf!=null) {
            Destroy(_rootTf.gameObject);
            _rootTf = null;
        }
    }

    // Private ------------
    void _SetEnabled(bool value)
    {
        enabled = value;
        _go.SetActive(value);
    }

    void _OnStartTracing(EvriViaUnit me, EvriViaUnit target, EvriViaUnit.TracingReason reason)
    {
        // Only attack traces show the arrow.
        if(reason!=EvriViaUnit.TracingReason.Attack) {
            return;
        }

        // Do not show indicator for me that is not party leader and do not own target
        if (me.party.type == EvriViaParty.Type.My && (target == null || me.party != target.party || me == target)) {
            return;
        }

        _SetEnabled(true); // must enabled first otherwise this component will not get updated

        // The parameter target shadows the field, so the field needs this.; the old target's
        // highlight is cleared before it is replaced.
        if (this.target != null) {
            this.target.HideHighlight();
        }
        this.target = target;
        // Restarts the one-second pulse and fade.
        time = 0;
    }
}
