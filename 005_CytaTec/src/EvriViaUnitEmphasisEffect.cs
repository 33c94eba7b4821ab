/*
 * A camera image effect that draws chosen units brightly over a darkened copy of the screen for a
 * set time. Refresh resets the timer and turns the component on. Update keeps a hidden second
 * camera in step with targetCamera, optionally moves it toward a single unit, and turns the
 * component off once duration has passed. On each render the units, and optionally the terrain's
 * depth, are moved onto one layer for a moment. They are drawn into a temporary texture and then
 * set back to their old layers. A material then blends that texture over the source image, fading
 * it out over the second half of the duration.
 */
using UnityEngine;
using System.Collections.Generic;

/**
 * 강조효과 카메라
 */
public class EvriViaUnitEmphasisEffect : MonoBehaviour {

	/**
	 * 강조 대상 유닛 리스트
	 */
	public List<GameObject> targetUnits = new List<GameObject>();
	/// <summary>
	/// This is the camera whose settings the emphasis camera copies every frame. Refresh does
	/// nothing without it.
	/// </summary>
	public Camera targetCamera;

	/**
	 * 강조효과 유지시간
	 */
	public float duration = 1f;

	/**
	 * 강조대상 유닛 확대값
	 */
	public float multiplier = 1.25f;

	/**
	 * 배경 컬러
	 */
	public Color backgroundColor = new Color(0, 0, 0, 0.75f);

	/**
	 * 카메라 depth 조정
	 */
	public int depth = int.MinValue;

	/**
	 * 페이드 여부
	 */
	public bool fade = true;

	/**
	 * false인 경우 지형의 depth는 <-2 이다.
	 * 따라서, 이 캐릭터 사이에 지형이 있는 경우에도 캐릭터가 항상 강조되어진다.
	 * true인 경우에는 지형의 depth값을 비교해서 제일 높은 depth값으로 비교하도록 한다.
	 */
	public bool rendersGroundDepth = false;

	/// <summary>
	/// Created disabled in Start and only rendered by hand from OnRenderImage.
	/// </summary>
	Camera _emphasisCamera;
	Material _mat;
	/// <summary>
	/// Starts at MaxValue so nothing is emphasised until Refresh sets it to 0.
	/// </summary>
	float _time = float.MaxValue;

	// effect_depth
	Shader _depthOnlyShader;
	int _layer;
	int _cullingMask;

	/// <summary>
	/// Remembers each transform's original layer so it can be restored right after each render.
	/// </summary>
	Dictionary<Transform, int> _tfLayerDict = new Dictionary<Transform, int>();
	/// <summary>
	/// Holds HudPoint transforms and their children so they stay off the emphasis layer.
	/// </summary>
	HashSet<Transform> _ignoredTfs = new HashSet<Transform>();

	int _texWidth;
	int _texHeight;

	void Start() {
		_emphasisCamera = new GameObject("_emphasis_camera").AddComponent<Camera>();
		_emphasisCamera.enabled = false;

		_CheckDeviceSettings(out _texWidth, out _texHeight);

		_mat = new Material(Resources.Load<Shader>("GOR_EvriViaEmphasis"));

		// effect_depth
		_depthOnlyShader = Resources.Load<Shader>("GOR_EvriViaEmphasis_DepthOnly");
		_layer = LayerMask.NameToLayer("SkillAniEffect");
		// A culling mask with only the emphasis layer, so the camera draws just the objects moved
		// onto it.
		_cullingMask = 1 << _layer;
	}

	/**
	 * 디바이스 설정에 따른 텍스쳐 사이즈 조정 
	 */
	private void _CheckDeviceSettings(out int texWidth, out int texHeight) {
		texWidth = texHeight = 512;

		int qualityLevel = QualitySettings.GetQualityLevel();
		string[] qualityNames = QualitySettings.names;

		// Quality levels without a matching name give an empty string, which falls through to 512.
		string qualityName = qualityLevel < qualityNames.Length ? qualityNames[qualityLevel].ToLower() : string.Empty;

		if (qualityName.Contains("good")) {
			texWidth = texHeight = 1024;
		}
		else if (qualityName.Contains("beautiful") || qualityName.Contains("fantastic")) {
			texWidth = Screen.width;
			texHeight = Screen.height;
		}
		else {
			texWidth = texHeight = 512;
		}
	}

	void Update() {
		// A negative duration keeps the effect running until Refresh is called with no units.
		if (duration < 0 || _time < duration) {
			// The copy is made again every frame, so the position offset below is always measured
			// from targetCamera and does not build up.
			_emphasisCamera.CopyFrom(targetCamera);
			// Alpha is dropped here because it is sent separately to the material as _Alpha.
			_emphasisCamera.backgroundColor = new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b);
			_emphasisCamera.rect = new Rect(0, 0, 1, 1);

			if (depth == int.MinValue) {
				// With the int.MinValue sentinel, the camera depth becomes one above the depth
				// copied from targetCamera.
				_emphasisCamera.depth++;
			}
			else {
				_emphasisCamera.depth = depth;
			}

			_emphasisCamera.aspect = (float)16f / (float)9f;

			// 하나인 경우만 카메라를 강조유닛 위치로 이동한다.
			if (targetUnits.Count == 1) {
				GameObject unit = targetUnits[0];
				if (unit != null) {
					// The camera moves a fraction min(√t, 1 − 1/multiplier) of the way toward the
					// unit. With a multiplier of 1.25 the cap is 0.2, which is reached at t = 0.04
					// s.
					_emphasisCamera.transform.position += (unit.transform.position - _emphasisCamera.transform.position) * Mathf.Min(Mathf.Sqrt(_time), 1.0f - (1.0f / multiplier));
				}
			}

			// Uses unscaled time, capped per frame, so the effect lasts the same real time under
			// time scaling.
			_time += Mathf.Min(Time.maximumDeltaTime, Time.unscaledDeltaTime);
		}
		else {
			enabled = false;
		}
	}

	public void OnRenderImage(RenderTexture src, RenderTexture dst) {
		// Right after Refresh, _time is 0, so the first frame passes through without emphasis.
		if (_time > 0) {
			if (duration < 0 || _time < duration) {
				if (targetUnits.Count > 0) {
					// 비디오 렌덜 텍스쳐
					RenderTexture renderTexture = RenderTexture.GetTemporary(_texWidth, _texHeight, 16, RenderTextureFormat.ARGB32);
					renderTexture.filterMode = FilterMode.Bilinear;

					_emphasisCamera.targetTexture = renderTexture;
					_emphasisCamera.clearFlags = CameraClearFlags.SolidColor;

					if(rendersGroundDepth && _depthOnlyShader != null) {
						GameObject mapObject = null;
						if (EvriViaController.sharedInstance != null) {
							mapObject = EvriViaController.sharedInstance.stageManager.mapObject;
						}

						if (mapObject == null) {
							// maptile의 top은 전부 Ignore이므로 normal mapobject만 그리도록 한다.
							_emphasisCamera.cullingMask = (1 << 10) + (1 << 16);
							_emphasisCamera.RenderWithShader(_depthOnlyShader, null);

							// backgound
							_emphasisCamera.clearFlags = CameraClearFlags.Nothing;
						}
						else {
							GameObject renderTarget = mapObject;
							if (mapObject.transform.Find("01_TERRAIN") != null) {
								// 지형 모델만 렌더한다.
								renderTarget = mapObject.transform.Find("01_TERRAIN").gameObject;
							}

							Transform[] transforms = renderTarget.GetComponentsInChildren<Transform>();

							// 대상 transform의 모든 자식을 _layer로 넣는다.
							for (int i = 0; i < transforms.Length; i++) {
								// Layers are saved before the move, so they can be restored after
								// the single depth render.
								_tfLayerDict[transforms[i]] = transforms[i].gameObject.layer;
								transforms[i].gameObject.layer = _layer;
							}

							// 강조 유닛을 제외한 대상 transform을 렌더하기 위해 컬링마스크를 변경한다.
							_emphasisCamera.cullingMask = _cullingMask;
							_emphasisCamera.RenderWithShader(_depthOnlyShader, null);

							// backgound
							_emphasisCamera.clearFlags = CameraClearFlags.Nothing;

							// layer를 원상복구한다.
							foreach (KeyValuePair<Transform, int> pair in _tfLayerDict) {
								pair.Key.gameObject.layer = pair.Value;
							}
							_tfLayerDict.Clear();
						}
					}

					// 강조 유닛과 상위 유닛 이펙트를 강조 캐릭터의 내부 이펙트로 변경하여 렌더텍스쳐를 생성한다.
					for (int i = 0; i < targetUnits.Count; i++) {
						GameObject unit = targetUnits[i];

						if (unit != null) {
							Transform[] transforms = unit.GetComponentsInChildren<Transform>();
							for (var j = 0; j < transforms.Length; j++) {
								// A child is skipped when its parent is already marked ignored, so
								// a HudPoint's whole subtree is left out as long as parents come
								// before children in the array.
								bool ignore = transforms[j].name.Equals("HudPoint") ||
								             (transforms[j].parent != null && _ignoredTfs.Contains(transforms[j].parent));

								if (!ignore) {
									// Units that share transforms are recorded only once, so the
									// first original layer is the one that gets restored.
									if (!_tfLayerDict.ContainsKey(transforms[j])) {
										_tfLayerDict[transforms[j]] = transforms[j].gameObject.layer;
										transforms[j].gameObject.layer = _layer;
									}
								}
								else {
									if (!_ignoredTfs.Contains(transforms[j])) {
										_ignoredTfs.Add(transforms[j]);
									}
								}
							}
						}
					}

					// 강조 유닛만 렌더링한다.
					_emphasisCamera.cullingMask = _cullingMask;
					_emphasisCamera.Render();

					// layer를 원상복구한다.
					foreach (KeyValuePair<Transform, int> pair in _tfLayerDict) {
						pair.Key.gameObject.layer = pair.Value;
					}
					_tfLayerDict.Clear();
					_ignoredTfs.Clear();

					_mat.SetTexture("_EmphasisTex", renderTexture);

					float lerp = 1;
					if (fade && duration > 0) {
						// The lerp stays at 1 for the first half and then falls linearly to 0. For
						// example, duration 1 at t = 0.75 gives 1 − 0.5 = 0.5.
						lerp = 1 - Mathf.Clamp((_time - duration * 0.5f) * 2 / duration, 0, 1);
					}

					_mat.SetFloat("_Alpha", backgroundColor.a);
					_mat.SetFloat("_Lerp", lerp);

					Graphics.Blit(src, dst, _mat);

					_emphasisCamera.targetTexture = null;
					// The camera is detached before the temporary texture is released, so it does
					// not keep a reference to a returned texture.
					RenderTexture.ReleaseTemporary(renderTexture);
				}
				else {
					Graphics.Blit(src, dst);
				}
			}
			else {
				Graphics.Blit(src, dst);
			}
		}
		else {
			Graphics.Blit(src, dst);
		}
	}

	/// <summary>
	/// Restarts the effect from time 0, and only when there is a unit and a camera to use.
	/// </summary>
	public void Refresh() {
		if (targetUnits.Count > 0 && targetCamera != null) {
			enabled = true;
			_time = 0;
		}
		else {
			enabled = false;
		}
	}
}
