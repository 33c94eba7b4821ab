/*
 * Fades a panel that fills the camera view from startColor to endColor and back over duration
 * seconds, then hides it. Run calls _Init, which sizes child 0 to the view on first use and resets
 * the timer and colour each time. Run then lets Update drive the fade and re-centres the camera in
 * x and y.
 */
using UnityEngine;

public class WhitePanelControl : MonoBehaviour {
	public Camera camMain;
	private Transform _whitePanel;
	private Material _panelMat;
	public string changingVariName;

	
	[SerializeField]
	public Color endColor = new Color (0f, 0f, 0f, 0.5f);
	[SerializeField]
	public Color startColor = new Color (1f, 1f, 1f, 0.5f);
	
	private float _speed;
	private Color _panelColor;
	
	public float duration = 0f;
	
	private void _Init(){
		if (!_init) {
			float width = 0;
			float height = 0;

			if (camMain == null) {
				camMain = transform.parent.GetComponentInChildren<Camera>();
			}
			if (camMain != null) {

				// 공식에 나누어 씌운다.
				// cam에서 본 x축 세로 폭을 구한다.
				float x = camMain.fieldOfView / 2f;
				// The distance from camera to panel along z is used to size the panel at that
				// depth.
				float z = Mathf.Abs(camMain.transform.position.z - transform.position.z);
				float az = z / Mathf.Cos(x / 180f * Mathf.PI);
				// 이등변 삼각형의 높이 공식에서 산출한다.
				height = az * Mathf.Sin(x / 180f * Mathf.PI) * 2;
				// 종횡비로부터 가로폭을 산출한다.
				width = height * 16f / 9f;
			}
			
			if (_whitePanel == null) {
				_whitePanel = transform.GetChild (0);
			}
			if (_whitePanel != null) {
				_whitePanel.localScale = new Vector3(width, height, 1);
				_whitePanel.GetComponent<Renderer>().material.SetColor (changingVariName, Color.black);
				_panelMat = _whitePanel.GetComponent<Renderer> ().material;
			}
		}

		// This is half of duration. The panel reaches endColor at the midpoint and is back at
		// startColor when duration ends.
		_speed = duration / 2f;
		this._spendTime = 0;
		_panelMat.SetColor(changingVariName, startColor);
		_init = true;
		_run = false;
	}
	
	
	private bool _init;
	private bool _run;
	private float _spendTime;
	
	// MonoBehavior.
	void OnEnable(){
	}
	
	public void Run(){
		_Init();
		_run = true;
		this.transform.gameObject.SetActive (true);
		camMain.transform.localPosition = new Vector3 (0, 0, camMain.transform.localPosition.z);
	}
	
	public void Stop(){
		_run = false;
		this.transform.gameObject.SetActive(false);
	}
	
	private float _pingPongTime;

	void Update(){
		if (_init && _run) {

			// 終了判定
			if(_spendTime >= duration){
				Stop();
			}

			// spend time更新
			_pingPongTime = Mathf.PingPong(_spendTime, _speed)/_speed;
			_panelColor = Color.Lerp(startColor, endColor, _pingPongTime);
			if (_panelMat != null) {
				_panelMat.SetColor (changingVariName, _panelColor);
			}
			_spendTime += Time.deltaTime;	
		}
			
	}
}
