/*
 * On Start, builds a Perlin noise map of the configured size and draws it on the first MapDisplay
 * found in the scene.
 */
using UnityEngine;

public class MapGenerator : MonoBehaviour {

	public int mapWith;
	public int mapHight;
	public float noiseScale;
	public bool autoUpdate;

	public void GenerateMap() {
		float[,] noiseMap = Noise.GenerateNoiseMap (mapWith, mapHight, noiseScale);
		
		MapDisplay display = FindObjectOfType<MapDisplay>();
		display.DrawNoiseMap(noiseMap);
	}

	void Start () {
		GenerateMap ();
	}

}
