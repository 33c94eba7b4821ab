/*
 * Store equipment row whose display name is built lazily from the stored name and cached in
 * _newName.
 */
using System;
using System.Linq;

public struct GdStoreEquipData : GdBase
{
	public int id { get; set; }
	public int equipId;
	private string _equipName;
	public string equipName
	{
		get { return GetName(); }
		set { _equipName = value; }
	}
	public int levelMax;
	public string equipType;
	public string valueType;
	public int itemValue;
	public float attackSpeed;
	public int normalAttrCount;
	public int specialAttrCount;
	public int limitedLevel;

	private string _newName;
	public string GetName()
	{
		// Built on the first call only; setting equipName later leaves the cached name as it was,
		// while a null name is checked again on each call.
		if( _newName == null)
		{
			// Names containing an underscore are treated as space-separated localization keys,
			// each translated and rejoined with single spaces; other names pass through unchanged.
			if( _equipName != null && _equipName.Contains("_"))
			{
				_newName = string.Empty;
				string[] words = _equipName.Split(' ');
				for( int i = 0; i < words.Length; ++i)
				{
					if( i > 0)
						_newName += " ";
					_newName += LocalizationManager.GT_Equip(words[i]);
				}
			}
			else
			{
				_newName = _equipName;
			}
		}
		return _newName;
	}
}
