/*
 * Lays out a row of star sprites. Init clones the star template until maxCount stars exist, each
 * drawn one depth above the previous. Set shows the first count stars at steps of width plus
 * spacing and moves the anchor for left, center or right alignment. Set calls Init itself, so it
 * can run before Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaUIStarGrade : MonoBehaviour
{
	public enum Alignment
	{
		Left,
		Center,
		Right
	}

	public int maxCount = 6;
	public GameObject star;
	public GameObject anchor;

	private int _currentCount = 0;
	private Alignment _alignment;
	private List<GameObject> _stars = new List<GameObject>();
	private float _spacing = -22f;
	private float _width = 64f, _realWidth;
	private bool _init = false;

	public void Start()
	{
		this.Init();
	}

	public void Init()
	{

		if(_init == false && star != null)
		{
			//starスプライト複製
			_stars.Add(star);
			_width = star.GetComponent<UISprite>().width;
			// _realWidth is the horizontal reach of half the star turned 35 degrees. For width 64:
			// diagonal = sqrt(64*64*0.5) ≈ 45.25, and cos 35° × 45.25 ≈ 37.07.
			float diagonal = Mathf.Sqrt(_width*_width*0.5f);
			_realWidth = Mathf.Cos(35*Mathf.Deg2Rad)*diagonal;

			for(int i=0; i<maxCount-1; ++i)
			{
				GameObject obj = GameObject.Instantiate(star) as GameObject;
				obj.transform.parent = star.transform.parent;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localScale = Vector3.one;
				obj.transform.localEulerAngles = star.transform.localEulerAngles;

				//UISprite depth layer変更
				UISprite sprite = obj.GetComponent<UISprite>();
				if(sprite != null)
				{
					sprite.depth = sprite.depth + (i+1);	//starから+1深くするため
				}
				
				_stars.Add(obj);
			}
			_init = true;

			//初期化
			this.Set(0, -22, EvriViaUIStarGrade.Alignment.Left);

		}
	}

	public void Set(int count, float spacing = -22, Alignment alignment = Alignment.Left)
	{
		this.Init();

		//Max以内に調整
		count = Mathf.Clamp(count, 1, this.maxCount);

		if(count != _currentCount || spacing != _spacing || alignment != _alignment)
		{
			float anchor_x = 0.0f;
			if(alignment == Alignment.Center)
			{
				// Center example with width 64, spacing -22 and 3 stars: total = 2 × 37.07 + 2 ×
				// 42 ≈ 158.14. The anchor x becomes -79.07 + 37.07 = -42.
				float width_total = _realWidth*2 + (_width + spacing)*(count-1);
				anchor_x = width_total*(-0.5f);
			}
			else if(alignment == Alignment.Right)
			{
				float width_total = _realWidth*2 + (_width + spacing)*(count-1);
				anchor_x = -width_total;
			}		
			
			
			Vector3 pos = new Vector3(_width + spacing, 0f, 0f);
			_alignment = alignment;
			_spacing = spacing;
			_currentCount = count;
			// This loop relies on _stars holding maxCount entries, which the clones made in Init
			// provide.
			for(int i=0; i<maxCount; ++i)
			{
				_stars[i].SetActive( i < _currentCount );
				_stars[i].transform.localPosition = pos*(float)i;
			}

			if(this.anchor != null)
			{
				this.anchor.transform.localPosition = new Vector3(anchor_x + _realWidth, 0f, 0f);
			}
		}
	}
}
