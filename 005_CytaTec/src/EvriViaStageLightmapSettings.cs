/*
 * Holds a stage's lighting data as deserialized from JSON: fog values for the render settings,
 * lightmap texture names per slot, and per-renderer lightmap index and scale-offset entries found
 * by name or child index.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaStageLightmapSettings {

	public FogInfo fogInfo;
	 
	public List<LightmapData> lightmapDatas = new List<LightmapData>();
	public List<LightmapInfo> lightmapInfos = new List<LightmapInfo>();
	 
	public struct FogInfo {
		public bool fog;
		public FogMode fogMode;
		public float r;
		public float g;
		public float b;
		public float a;
		public float fogDensity;
		public float fogStartDistance;
		public float fogEndDistance;
		public string skybox;
	}

	public struct LightmapData {
		public string lightmapNear;
		public string lightmapFar;
	}

	public struct LightmapInfo {
		public string name;
		 
		public int childIndex;

		public int index;
		public float x;
		public float y;
		public float z;
		public float w;
	}
}
