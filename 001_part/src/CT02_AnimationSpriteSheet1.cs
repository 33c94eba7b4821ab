/*
 * Plays a sprite-sheet animation by scaling the material's main texture to one cell of a uvX by
 * uvY grid and shifting it each frame, cycling through the cells at fps.
 */
using UnityEngine;

[System.Serializable]
public class CT02_AnimationSpriteSheet1 : MonoBehaviour {
    public int uvX;
    public int uvY;
    public float fps;

    public CT02_AnimationSpriteSheet1() {
        uvX = 4;
        uvY = 2;
        fps = 24f;
    }

    public virtual void Update() {
        var index = (int)(Time.time * fps);
        // Wraps the time-based frame count over all cells. With 4x2 cells at 24 fps, 1 second
        // gives 24 % 8 = 0.
        index = index % (uvX * uvY);

        var size = new Vector2(1f / uvX, 1f / uvY);
        var column = index % uvX;
        var row = index / uvX;

        // Rows count down from the top because texture offsets start bottom-left. Index 5 gives
        // column 1, row 1 and offset (0.25, 0).
        var offset = new Vector2(column * size.x, 1f - size.y - row * size.y);

        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);
    }
}
