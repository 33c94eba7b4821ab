/*
 * Samples Mathf.PerlinNoise at each grid point divided by scale, so a larger scale zooms the noise
 * in.
 */
using UnityEngine;

public static class Noise {

	public static float[,] GenerateNoiseMap (int mapWith, int mapHight, float scale) {
		float[,] noiseMap = new float[mapWith,mapHight];

		// A non-positive scale is replaced by a tiny positive value to avoid division by zero.
		if (scale <= 0) {
			scale = 0.0001f;
		}


		for (int y = 0; y < mapHight; y++) {
			for (int x = 0; x < mapWith; x++) {

				// 기본 노이즈
				float pX = (float)x / scale;
				float pY = (float)y / scale;
				
				float noiseValue = Mathf.PerlinNoise (pX, pY);
				
				noiseMap[x,y] = noiseValue;
			}
		}
		return noiseMap;
	}



}
