/*
 * Shows one currency reward with just one of its three icons turned on, then counts the label up
 * to the amount. Each Show method stores the count and calls _PlayTweens, which first removes any
 * earlier label tween; OnDisable removes it as well.
 */
using UnityEngine;

public class EvriViaDimensionUIRewardItem : MonoBehaviour
{
	public UIWidget background;
	public UIWidget goldIcon;
	public UIWidget locoIcon;
	public UIWidget crystalDIcon;
	public UILabel countLabel;
	
	private InventoryItemSlot _slot;
	private AbstractGoTween _labelTween;
	private long _count = 0;

	public void OnDisable()
	{
		_ClearTweens();
	}

	public void ShowGold(long count)
	{
		_count = count;
		goldIcon.cachedGameObject.SetActive(true);
		locoIcon.cachedGameObject.SetActive(false);
		crystalDIcon.cachedGameObject.SetActive(false);
		countLabel.cachedGameObject.SetActive(true);

		_PlayTweens();
	}

	public void ShowDia(long count)
	{
		_count = count;
		goldIcon.cachedGameObject.SetActive(false);
		locoIcon.cachedGameObject.SetActive(true);
		crystalDIcon.cachedGameObject.SetActive(false);
		countLabel.cachedGameObject.SetActive(true);

		_PlayTweens();
	}

	public void ShowCrystalD(long count)
	{
		_count = count;
		goldIcon.cachedGameObject.SetActive(false);
		locoIcon.cachedGameObject.SetActive(false);
		crystalDIcon.cachedGameObject.SetActive(true);
		countLabel.cachedGameObject.SetActive(true);

		_PlayTweens();
	}

	private void _PlayTweens()
	{
		_ClearTweens();

		countLabel.text = "+" + "0";

		var labelChain = new GoTweenChain();
   
		labelChain.appendDelay(0.5f);
		// Counting starts after 0.5 s and lasts 0.166 s plus 0.00005 s per unit, so a count of
		// 10,000 takes 0.666 s.
		labelChain.append(new GoTween(countLabel, 0.166f + _count * 0.00005f, new GoTweenConfig().
			stringIntProp(
				"text",			// tweenProperty : text=int
				(int)_count,	// endValue : 목표 값
				true, 			// beginValueeIsRelative : 시작값이 상대값인지 선언 (항상 끝값에 도달함)
				false,			// addComma : 숫자단위 단위표기 컴마사용여부
				false, 			// startAtZero : 시작값을 0으로 강제할것인지?
				true			// rapidZero : 0 부터 따다다닥(like showPesent) [시작 처음부터 천천히]
			).setEaseType(GoEaseType.ExpoOut)));
		
		labelChain.play();

		_labelTween = labelChain;
	}

	private void _ClearTweens()
	{
		if (_labelTween != null)
		{
			Go.removeTween(_labelTween);
			_labelTween = null;
		}
	}
}
