/*
 * Places a UI panel at a fixed upper position when initialised and fills numbered reward slots
 * under a grid, one slot for each non-zero reward amount. SetRewardGoldLoco picks the next
 * numbered child and shows it, has InitRewardIconActive switch its sprites to match the reward
 * kind, and writes the amount into its label.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EvriViaClearAchievement : EvriViaUI
{
	public UILabel _labelTitle;

	List<object> _listData = new List<object>();

	/// <summary>
	/// Local position that InitData assigns to the panel before it starts the coroutine.
	/// </summary>
	Vector3 _vPosUp = new Vector3( 0f, 470f, 0f );
	Vector3 _vPosDown = new Vector3( 0f, 300f, 0f );
	
	float delay = 2f, moveTime = .5f;

	public List<object> ListData{
		get{ return _listData; }
		set{ _listData = value; }
	}

	//
	// Methods
	//
	public override void InitData ()
	{
		base.InitData ();

		// The position is reset before the coroutine starts, so each re-initialisation begins from
		// the same upper spot.
		gameObject.transform.localPosition = _vPosUp;
		StartCoroutine( InitCoroutine () );
	}
	
	// Update is called once per frame
	void Update () {
		// Pressing N runs InitData again, which resets the position and starts another coroutine
		// each time.
		if( Input.GetKeyDown( KeyCode.N ) ){
			InitData ();		
		}
	}

	IEnumerator InitCoroutine()
	{
		yield break;
	}
	
	/// <summary>
	/// nNowCount is passed by ref across calls so that successive rewards fill consecutive slots. A
	/// zero value leaves both the counter and the slots untouched.
	/// </summary>
	void SetRewardGoldLoco ( Transform tGrid, ref int nNowCount, string objName, int value, int btnKind )
	{
		Transform tObj = null;
		UILabel labelObj = null;

		if( !value.Equals( 0 ) )
		{
			nNowCount++;
			// Child names are objName plus a two-digit index: with objName Reward and nNowCount
			// raised to 3, the lookup is Reward03.
			tObj = tGrid.FindChild( string.Format("{0}{1:00}", objName, nNowCount ) );
			tObj.gameObject.SetActive ( true );
			InitRewardIconActive ( tObj, btnKind );

			tObj = tObj.FindChild( "Label_Many" );
			labelObj = tObj.GetComponent<UILabel>();
			// N0 adds group separators and no decimals, so 12500 shows as +12,500 in a culture
			// that groups with commas.
			labelObj.text = string.Format("+{0}", value.ToString("N0"));
		}
	}

	void SetRewardEquipItem ( Transform tGrid, ref int nNowCount, string objName, int equip )
	{

	}
	
	void SetRewardUnionItem ( Transform tGrid, ref int nNowCount, string objName, int item, int itemValue )
	{
		
	}

	void InitRewardIconActive ( Transform tIcon, int kind )
	{
		Transform tSpGold, tSpLoco, tSpExp, tSpBack;
		tSpGold = tIcon.FindChild( "Sprite_Gold" );
		tSpLoco = tIcon.FindChild( "Sprite_Loco" );
		tSpExp = tIcon.FindChild( "Sprite_EXP" );
		tSpBack = tIcon.FindChild( "Sprite_Back" );
		
		// Kinds 1, 2 and 3 each show exactly one of the EXP, Loco and Gold sprites plus the
		// backing sprite. Any other kind hides all four.
		switch( kind )
		{
		case 1 :		// Exp
			tSpExp.gameObject.SetActive ( true );
			tSpLoco.gameObject.SetActive ( false );
			tSpGold.gameObject.SetActive ( false );
			tSpBack.gameObject.SetActive ( true );
			break;
		case 2 :	// Loco
			tSpExp.gameObject.SetActive ( false );
			tSpLoco.gameObject.SetActive ( true );
			tSpGold.gameObject.SetActive ( false );
			tSpBack.gameObject.SetActive ( true );
			break;
		case 3 :	// Gold
			tSpExp.gameObject.SetActive ( false );
			tSpLoco.gameObject.SetActive ( false );
			tSpGold.gameObject.SetActive ( true );
			tSpBack.gameObject.SetActive ( true );
			break;
		default :
			tSpExp.gameObject.SetActive ( false );
			tSpLoco.gameObject.SetActive ( false );
			tSpGold.gameObject.SetActive ( false );
			tSpBack.gameObject.SetActive ( false );
			break;
		}
	}
}
