/*
 * Animates the tiling and offset of each named texture property on this renderer's material. Both
 * grow linearly from the values recorded on enable. After spenTimeMax seconds they snap back to
 * the recorded values.
 */
using UnityEngine;

public class UvTilingOffsetScript : MonoBehaviour {
	
	private Renderer thisRenderer;
	
	public string[] texName;
	
	private int texCnt;
	
	private Vector2[] tile;
	private Vector2[] offset;
	
	/// <summary>
	/// Indexed in parallel with texName, as is offsetSpeed, so each needs at least as many entries.
	/// </summary>
	public Vector2[] tildAdd;
	public Vector2[] offsetSpeed;
	
	public float spenTimeMax;
	private float spendTime;
	void Start () {
		DefaultSetSave();
	}
	
	void OnEnable () {
		DefaultSetSave();
	}
	
	void OnApplicationQuit(){
		SavedSetLoad();
	}
	
	void OnDisable () {
		SavedSetLoad();
	}
	
	private void DefaultSetSave(){
		thisRenderer = GetComponent<Renderer>();
		
		texCnt = texName.Length;
		
		tile = new Vector2[texCnt];
		offset = new Vector2[texCnt];
		
		for (int i = 0; i < texCnt; i++) {
			tile[i] = thisRenderer.material.GetTextureScale("" + texName[i] + "");
			offset[i] = thisRenderer.material.GetTextureOffset("" + texName[i] + "");	
		}
	}
	
	private void SavedSetLoad(){
		
	}
	
	void Update () {
		for (int i = 0; i < texCnt; i ++ ) {
			// Adds rate times elapsed time to the recorded value; for example, tildAdd (0.5, 0)
			// after 2 s adds 1 to the x tiling.
			thisRenderer.material.SetTextureScale("" + texName[i] + "", tile[i] + tildAdd[i] * this.spendTime);
			thisRenderer.material.SetTextureOffset("" + texName[i] + "", offset[i] + offsetSpeed[i] * this.spendTime);
		}
		
		spendTime += Time.deltaTime;
		if (spendTime > spenTimeMax) {
			this.spendTime = 0;
		}
	}
}
