/*
 * Forces the renderer's shared material into a set render queue, either every frame or once in
 * play mode, and also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class SZUIRenderQueue : MonoBehaviour {
	
	public bool runOnlyOnce;
	public int renderQueue = 3000;
	
	void Start()
	{
		Update();
	}
	
	void Update()
	{
		if(GetComponent<Renderer>() != null && GetComponent<Renderer>().sharedMaterial != null)
		{
			// Because sharedMaterial is shared, every renderer using that material gets this
			// queue.
			GetComponent<Renderer>().sharedMaterial.renderQueue = renderQueue;
		}
		
		if(runOnlyOnce && Application.isPlaying)
		{
			this.enabled = false;
		}
	}
}
