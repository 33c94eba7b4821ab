/*
 * Checks CytaTec.SecureValue: at start it logs the struct's marshalled size and an int-to-uint
 * round trip. Each frame it times 1000 random read-modify-writes on a StatBuffer, and every 60th
 * frame it logs that frame's elapsed milliseconds.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class SecureValueTest : MonoBehaviour {
    public CytaTec.SecureValue val = new CytaTec.SecureValue(0);
    public int val2;
    public CytaTec.SecureValue fval = new CytaTec.SecureValue(0f);
    public float val3;

    public CytaTec.StatBuffer buffer = new CytaTec.StatBuffer();

    int i;

    Stopwatch watch = new Stopwatch();

    // Use this for initialization
    void Start () {
        int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CytaTec.SecureValue));
        Debug.Log("sizeof(SecureValue)=" + size);

        val = new CytaTec.SecureValue(-1);
        // An unchecked cast of -1 gives 4294967295, and casting that back to int restores -1.
        uint temp = (uint)val.intValue;
        Debug.Log("int->uint:"+ temp);
        val = new CytaTec.SecureValue((int)temp);
        Debug.Log("uint->int:" + val.intValue);
    }
	
	// Update is called once per frame
	void Update () {
        watch.Reset();
        watch.Start();
        for (int i = 0; i < 1000; ++i)
        {
            // The int overload of Random.Range excludes 28, so the indices run from 0 to 27.
            buffer[(CytaTec.StatType)UnityEngine.Random.Range(0, 28)] = 137 + buffer[(CytaTec.StatType)UnityEngine.Random.Range(0, 28)];
        }
        val2 = (int)buffer[CytaTec.StatType.Level];
        watch.Stop();
        // The loop's i is out of scope here, so this increments the field i that counts frames.
        if (++i % 60 == 0)
        {
            Debug.Log(watch.ElapsedMilliseconds);
            i = 0;
        }
        
    }
}
