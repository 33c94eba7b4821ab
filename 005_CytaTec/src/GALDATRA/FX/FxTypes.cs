/*
 * Declares two parameterless callback signatures and a serializable pair of material and UV-speed
 * arrays.
 */
using System;
using UnityEngine;

namespace GALDATRA.FX
{
    public delegate void Dele();

    internal delegate void UpdateDel();

    [Serializable]
    public struct twistSt
    {
        public Material[] twist;

        public Vector2[] speedUvEach;
    }
}
