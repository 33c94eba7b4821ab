/*
 * Moves a spawned coin toward the first living party member. Once it arrives, a pooled UI sprite
 * flies from its screen position toward the gold counter, the gold label is tweened, and the coin
 * removes itself. The play manager, UI root, coin icon and sprite pool are static and shared by
 * every instance: Awake fills them and any instance's OnDestroy clears them.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvriViaCoinMover : MonoBehaviour {
	private static EvriViaPlayManager _playManager = null;
	private Transform _cachedTransform;
	private Transform _followTarget;

	private static GameObject _uiRoot = null;
	private static UISprite _coinIcon = null;
	private static Queue<UISprite> _unusedCoins = new Queue<UISprite>();
	private static int _mover = 0;

	private float _followSpeed = 40f;
	private float _rotationSpeed = 5f;

	
	void Awake() {
		_cachedTransform = transform;

		++_mover;

		if (_playManager == null) {
			_playManager = EvriViaController.sharedInstance.playManager;
		}
		
		if (_uiRoot == null) {
			_uiRoot = GameObject.Find("UI Root");
		}
		if (_uiRoot != null) {
			// Two hierarchy paths are tried for the gold icon. If neither exists, the coin still
			// flies but no UI sprite is shown.
			Transform trCoin = _uiRoot.transform.Find("Battle_Stage(Clone)/Top/Label_Gold/Sprite_Gold");
			if (trCoin == null) {
				trCoin = _uiRoot.transform.Find("Battle_Stage_L/UI/Top/Label_Gold/Sprite_Gold");
			}
			if (trCoin != null) {
				_coinIcon = trCoin.GetComponent<UISprite>();
			}
		}
	}

	void Update() {
		if (_followTarget != null) {
			Vector3 diff = _followTarget.position - _cachedTransform.position;
			float distance = diff.magnitude;
			// Within 0.6 units the coin counts as arrived. When farther than one frame's travel it
			// faces the target outright; when closer it turns gradually, and since it moves along
			// its forward vector, that last stretch can curve. At speed 40 and a 0.02 s frame it
			// moves up to 0.8 units.
			if (distance > 0.6f) {
				diff /= distance;
				if (distance > _followSpeed * Time.deltaTime) {
					_cachedTransform.rotation = Quaternion.LookRotation(diff);
				}
				else {
					_cachedTransform.rotation = Quaternion.Lerp(_cachedTransform.rotation, Quaternion.LookRotation(diff), _rotationSpeed * Time.deltaTime);
				}
				_cachedTransform.position += _cachedTransform.forward * Mathf.Min(distance, _followSpeed * Time.deltaTime);
			}
			else {
				_OnClose();
			}
		}
	}

	void OnDestroy() {
		_unusedCoins.Clear();
		_playManager = null;
		_uiRoot = null;
		_coinIcon = null;
	}

	/// <summary>
	/// The target is chosen on each enable, so a coin reused from the object pool heads for
	/// whichever member is alive first at that moment.
	/// </summary>
	void OnEnable() {
		if (_playManager != null) {
			EvriViaParty party = _playManager.myParty;
			for (int index = 0; index < party.members.Count; ++index) {
				EvriViaUnit unit = party.members[index];
				if (unit.isAlive) {
					_followTarget = unit.cachedTransform;
					break;
				}
			}
		}
	}

	private void _OnClose() {
		//코인 연출
		Vector3 soulWP = EvriViaController.sharedInstance.gameDirector.mainCamera.WorldToScreenPoint(_cachedTransform.position);
		// Shifts screen coordinates so the screen centre is the origin, then raises them by 50,
		// giving the sprite's local position under the UI root.
		Vector3 soulUI = new Vector3(soulWP.x - Screen.width * 0.5f, soulWP.y - Screen.height * 0.5f + 50.0f);

		if (_uiRoot != null && _coinIcon != null && _coinIcon.gameObject != null) {
			UISprite newCoin = null;
			// The pool grows by ten hidden copies of the gold icon when it is empty. Each sprite
			// returns to the pool when its move tween completes.
			if (_unusedCoins.Count == 0) {
				for (int i = 0; i < 10; ++i) {
					GameObject obj = NGUITools.AddChild(_uiRoot, _coinIcon.gameObject);
					newCoin = obj.GetComponent<UISprite>();
					_unusedCoins.Enqueue(newCoin);
					NGUITools.SetActive(newCoin.cachedGameObject, false);
				}
			}
			newCoin = _unusedCoins.Dequeue();
			NGUITools.SetActive(newCoin.cachedGameObject, true);
			newCoin.cachedTransform.localPosition = soulUI;
			newCoin.color = Color.white;

			Go.to(newCoin, 0.4f, new GoTweenConfig().colorProp("color", new Color(1f, 1f, 1f, 0f)).setEaseType(GoEaseType.SineOut));
			Go.to(newCoin.cachedTransform, 0.3f,
				new GoTweenConfig()
				.localPosition(new Vector3(27, 240 + 100))
				.setEaseType(GoEaseType.SineOut)
				.onComplete((c) => {
					_AddGold();
					_unusedCoins.Enqueue(newCoin);
					NGUITools.SetActive(newCoin.cachedGameObject, false);
				}));
		}
		if (_playManager != null) {
			if (_playManager.mode.objectPool.IsSpawned(_cachedTransform)) {
				_playManager.mode.objectPool.Despawn(_cachedTransform);
			}
		}
		else {
			Destroy(this.gameObject);
		}
	}

	private void _AddGold() {
		// The label's text counts up as an integer to the stage's gold reward, unaffected by time
		// scale.
		UILabel lblGetGold = EvriViaController.sharedInstance.battleUIManager.lblGetGold;
		Go.to(lblGetGold, 0.3f,
			new GoTweenConfig()
			.stringIntProp("text", Global.stageRewardGetGold)
			.setEaseType(GoEaseType.SineOut)
			.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
	}
}
