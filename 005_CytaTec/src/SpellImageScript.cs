/*
 * Swaps the main texture of thisRenderer through a step index that resets on Start and OnEnable
 * and advances on NextImage.
 */
using UnityEngine;

public class SpellImageScript : MonoBehaviour {
	public Texture[] spellImg;
	public Renderer thisRenderer;
	
	private int _currentIndex;
	
	void Start () {
		DefaultImage();
	}
	
	void OnEnable () {
		DefaultImage();
	}
	
	public void DefaultImage(){
		_currentIndex = 0;
		SetImage(_currentIndex);
	}
	
	public void NextImage(){
		_currentIndex ++;
		SetImage(_currentIndex);
	}
	
	public void SetDefault(){
		DefaultImage();
	}
	
	public void SetImage(int idx){
		idx = Mathf.Clamp(idx, 0, 5);
		// The index is clamped to 0 to 5 and halved, rounding up, so steps 0 to 5 show images 0,
		// 1, 1, 2, 2, 3. spellImg needs four entries.
		thisRenderer.material.SetTexture("_MainTex",  spellImg[(idx + 1)/ 2]); 
	}
}
