/*
 * On each Space press, times the DataManager call that initialises the GdNpc game data and logs
 * the elapsed seconds to three decimals.
 */
using UnityEngine;
using MiniJSON;
using NUnit.Framework;
using System;



public class GameDataLoadTest : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            DateTime t1 = DateTime.Now;

            DataManager.instance.InitGameData("GdNpc");

            DateTime t2 = DateTime.Now;

            Debug.Log(string.Format("Load : {0:0.000}s", (t2 - t1).TotalSeconds));
        }
    }
}
