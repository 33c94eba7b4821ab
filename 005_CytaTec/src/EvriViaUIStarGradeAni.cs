/*
 * Star grade display built from back slots and front stars. Init lays out maxGrade back slots
 * around zero and enables the fronts when there are enough of them. SetGrade shows the first grade
 * fronts by scaling them to one and hides the rest by scaling them to zero. SetGrade changes
 * nothing until _InitGrade has enabled the fronts.
 */
using UnityEngine;

public class EvriViaUIStarGradeAni : MonoBehaviour 
{
	public GameObject[] spriteFronts;
	public GameObject[] spriteBacks;

	public float gap = 45f;
	public float animationTime = 0.1f;

	int _grade ;
	bool _enable = false;	
	int _minGrade = 1;
	int _maxGrade = 5;

	public void Init(int minGrade, int maxGrade, int grade = 0)
	{
		// A grade of 0 means start at minGrade. Layout runs only when minGrade is positive and
		// maxGrade is greater than it.
		if(0 == grade) grade = minGrade;
		_minGrade = minGrade;
		_maxGrade = maxGrade;
		
		_enable = false;
		if(_minGrade > 0 && _maxGrade > _minGrade)
		{
			_InitGrade(maxGrade);
		}
		SetGrade(grade);
	}

	public void SetGrade(int grade)
	{
		_grade = grade;
		if(_enable)
		{
			for(int i=0; i<spriteFronts.Length; ++i)
			{
				spriteFronts[i].transform.localScale = (i<grade) ? Vector3.one : Vector3.zero;
			}
		}
	}	
	void _InitGrade(int maxGrade)
	{
		bool even = (maxGrade%2 == 0);
		// Positions are gap*i minus maxGrade*gap/2. With gap 45 and 5 grades, x runs -112.5,
		// -67.5, -22.5, 22.5 and 67.5.
		float firstPosX = maxGrade*gap/2;
		if(null != spriteBacks && spriteBacks.Length >= maxGrade)// max grade check
		{
			//ALL off node back
			foreach(GameObject node in spriteBacks)
			{
				node.gameObject.SetActive(false);
			}

			for(int i=0; i<maxGrade; ++i)
			{
				spriteBacks[i].gameObject.SetActive(true);
				spriteBacks[i].transform.localPosition = new Vector3((gap*i)-firstPosX, 0f, 0f);
			}
		}

		if(null != spriteFronts && spriteFronts.Length >= maxGrade)// max grade check
		{			
			_enable = true;
			for(int i=0; i<spriteFronts.Length; ++i)
			{
				spriteFronts[i].transform.localScale = Vector3.zero;
				spriteFronts[i].transform.localPosition = new Vector3((gap*i)-firstPosX, 0f, 0f);
			}
		}

	}
}
