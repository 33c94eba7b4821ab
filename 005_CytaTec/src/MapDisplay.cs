/*
 * Turns a 2D float map into a greyscale texture, where 0 is black and 1 is white, and puts it on
 * the shared material of the target renderer.
 */
using UnityEngine;

public class MapDisplay : MonoBehaviour {

	public Renderer textureRender;

	public bool isApplyResize;

	public void DrawNoiseMap(float[,] noiseMap){
		int width = noiseMap.GetLength (0);
		int height = noiseMap.GetLength (1);
		
		Texture2D texture = new Texture2D (width, height);
		
		Color[] colorMap = new Color[width * height];
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				// SetPixels expects rows in order, so pixel (x, y) goes to index y * width + x.
				// With width 4, (1, 2) lands at 9.
				colorMap[y * width + x] = Color.Lerp(Color.black, Color.white, noiseMap[x,y]);
			}
		}
		texture.SetPixels (colorMap);
		texture.Apply ();

		textureRender.sharedMaterial.mainTexture = texture;

		if (isApplyResize) {
			// Scales the renderer so that one texel maps to one unit in x and z.
			textureRender.transform.localScale = new Vector3 (width, 1, height);
		}
	}
	
}
