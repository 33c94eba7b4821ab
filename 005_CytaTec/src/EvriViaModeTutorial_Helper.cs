/*
 * Drives the visual props of a tutorial sequence and forwards named steps to the tutorial play
 * mode. Awake publishes the instance through sharedInstance and hides the four ani objects. Start
 * caches each sphere particle system's starting size, so UpdateSphere can rescale from that size
 * every frame. Run receives a step name and stops whatever coroutine it started before. It then
 * either starts the matching coroutine on the current EvriViaModeTutorial or fires a "next"
 * trigger on an Animator. Only one coroutine is tracked at a time, in _coroutine, which
 * EndCoroutine and OnDestroy stop.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaModeTutorial_Helper : MonoBehaviour {
	public static EvriViaModeTutorial_Helper sharedInstance { get; private set; }
	public int scene;
	public GameObject sphere;
	public Renderer sphereRenderer;
	public bool sphereParticleEnabled = true;
	public float sphereParticleSize = 1;
	/// <summary>
	/// Maps each particle system under sphere to the start size read in Start; these values are
	/// only written there, so repeated scaling multiplies the original size and never compounds.
	/// </summary>
	private Dictionary<ParticleSystem, float> sphereParticleSizeDict = new Dictionary<ParticleSystem, float>();
	public float sphereShake;
	public float SphereShake { get { return sphereShake; } set { sphereShake = value; } }
	public float SphereParticleSize { get { return sphereParticleSize; } set { sphereParticleSize = value; } }
	public GameObject sphereExplosion;
	
	public Transform[] h1;
	public Transform h2_0;
	public Transform[] h2_1;
	public Transform[] h2_2;
	public Transform[] h3;
	public Transform eb1, eb2, eb3;

	public Transform[] ep1;
	public Transform[] ep2;

	public Animator scene8;
	public GameObject scene8_black2;
	public Animator mode9;
	public GameObject mode9_black4;

	public Animator scene11;
	public GameObject scene12;
	public GameObject scene13;
	public GameObject scene13_black;

	static Dictionary<string, int> ahc;
	
	EvriViaModeTutorial _tutorial;
	Coroutine _coroutine;

	public GameObject ani1, ani2, ani3, ani4;

	public void Awake() {
		sharedInstance = this;
		ani1.SetActive(false);
		ani2.SetActive(false);
		ani3.SetActive(false);
		ani4.SetActive(false);
	}
	
	public void Start () {
		ParticleSystem[] pss = sphere.GetComponentsInChildren<ParticleSystem>();
		for (int i = 0; i < pss.Length; ++i) {
			var ps = pss[i];
			sphereParticleSizeDict[ps] = ps.startSize;
		}
	}
	
	public void Update () {
		// The sphere is active and animated only while scene is below 4; from 4 on it stays
		// inactive and UpdateSphere is not called.
		sphere.SetActive(scene < 4);
		if (scene < 4) UpdateSphere();
	}
	
	public void OnDestroy() {
		_tutorial = null;
		sharedInstance = null;

		if (_coroutine != null) {
			StopCoroutine(_coroutine);
			_coroutine = null;
		}
	}
	public void EndCoroutine() {
		if (_coroutine != null) {
			StopCoroutine(_coroutine);
			_coroutine = null;
		}
	}
	/// <summary>
	/// Draws ep1 points as red cubes and ep2 points as yellow cubes, and h1 as a green polyline
	/// with spheres on its first and last points; null h1 entries only leave gaps in the line.
	/// </summary>
	public void OnDrawGizmos() {
		Gizmos.color = Color.red;
		for (int i = 0; i < ep1.Length; ++i) {
			Gizmos.DrawCube(ep1[i].position, Vector3.one * 0.2f);
		}
		Gizmos.color = Color.yellow;
		for (int i = 0; i < ep2.Length; ++i) {
			Gizmos.DrawCube(ep2[i].position, Vector3.one * 0.2f);
		}

		Gizmos.color = Color.green;
		if (h1.Length > 0 && h1[0] != null) Gizmos.DrawSphere(h1[0].position, 0.2f);
		for (int i = 0; i < h1.Length - 1; ++i) {
			if (h1[i] != null && h1[i+1] != null) Gizmos.DrawLine(h1[i].position, h1[i+1].position);
		}
		if (h1.Length > 0 && h1[h1.Length-1] != null) Gizmos.DrawSphere(h1[h1.Length-1].position, 0.2f);
	}
	
	public void Run(string method) {
		if (_tutorial == null) {
			// Resolved lazily; stays null if the current play mode is not EvriViaModeTutorial, and
			// then any coroutine case throws.
			_tutorial = EvriViaController.sharedInstance.playManager.mode as EvriViaModeTutorial;
		}
		
		// Stopping first means any name ends the previous step's coroutine, including the
		// trigger-only steps and names that match no case.
		EndCoroutine();
		
		switch (method) {
			case "s1":
				_coroutine = StartCoroutine(_tutorial._S1());
				break;
			
			case "s2_1":
				_coroutine = StartCoroutine(_tutorial._S2_1());
				break;
			case "s2_2":
				_coroutine = StartCoroutine(_tutorial._S2_2());
				break;
			
			case "s3":
				_coroutine = StartCoroutine(_tutorial._S3());
				break;
			
			case "s4_1":
				_coroutine = StartCoroutine(_tutorial._S4_1());
				break;
			case "s4_2":
				_coroutine = StartCoroutine(_tutorial._S4_2());
				break;
			case "s4_3":
				_coroutine = StartCoroutine(_tutorial._S4_3());
				break;
			
			case "s5":
				_coroutine = StartCoroutine(_tutorial._S5());
				break;

			case "s6_1":
				_coroutine = StartCoroutine(_tutorial._S6_1());
				break;
			case "s6_2":
				_coroutine = StartCoroutine(_tutorial._S6_2());
				break;
			case "s6_3":
				_coroutine = StartCoroutine(_tutorial._S6_3());
				break;
			case "s6_4":
				_coroutine = StartCoroutine(_tutorial._S6_4());
				break;
			case "s6_5":
				_coroutine = StartCoroutine(_tutorial._S6_5());
				break;

			case "s8_1":
				_coroutine = StartCoroutine(_tutorial._S8_1());
				break;
			case "s8_2":
				_coroutine = StartCoroutine(_tutorial._S8_2());
				break;
			
			case "s9":
				_coroutine = StartCoroutine(_tutorial._S9());
				break;
			case "s9_2":
				_coroutine = StartCoroutine(_tutorial._S9_2());
				break;
			case "s9_3":
				_coroutine = StartCoroutine(_tutorial._S9_3());
				break;

			case "s10_1":
				_coroutine = StartCoroutine(_tutorial._S10_1());
				break;
			case "s10_2":
			// These steps only advance the mode9 Animator by one trigger per call and start no
			// coroutine, so _coroutine stays null afterwards.
			case "s10_3":
			case "s10_4":
			case "s10_5":
				mode9.SetTrigger("next");
				break;
			case "s10_6":
				_coroutine = StartCoroutine(_tutorial._S10_6());
				break;

			case "s11_1":
				_coroutine = StartCoroutine(_tutorial._S11_1());
				break;
			case "s11_2":
			case "s11_3":
			case "s11_4":
			case "s11_5":
				scene11.SetTrigger("next");
				break;
			case "s11_6":
				scene11.SetTrigger("next");
				_coroutine = StartCoroutine(_tutorial._S11_6());
				break;
			case "s11_7":
				scene11.SetTrigger("next");
				_coroutine = StartCoroutine(_tutorial._S11_7());
				break;
			
			case "s13_1":
				_coroutine = StartCoroutine(_tutorial._S13_1());
				break;
			case "s13_2":
				_coroutine = StartCoroutine(_tutorial._S13_2());
				break;
		}
	}
	
	public void NextScript() {
		EvriViaScenarioUI ui = EvriViaScenarioUI.current;
		// With no current scenario UI, or one that is not playing, the call does nothing.
		if (ui != null && ui.isPlaying) ui.Next();
		return;
	}

	public void Mode9() {
		mode9.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Each call moves the sphere to a random point within radius sphereShake of its parent's
	/// origin, skipped while Time.timeScale is 0 so a paused game holds it still. Each particle's
	/// start size is its cached size times sphereParticleSize, so a cached 0.5 with a multiplier of
	/// 2 gives 1. With immediate, the particle objects are also switched on or off to match
	/// sphereParticleEnabled.
	/// </summary>
	public void UpdateSphere(bool immediate = false) {
		if (Time.timeScale > 0) {
			sphere.transform.localPosition = Random.insideUnitSphere * sphereShake;
		}
		foreach (var p in sphereParticleSizeDict.Keys) {
			p.startSize = sphereParticleSizeDict[p] * sphereParticleSize;
			p.enableEmission = sphereParticleEnabled;
			if (immediate) p.gameObject.SetActive(p.enableEmission);
		}
	}
}
