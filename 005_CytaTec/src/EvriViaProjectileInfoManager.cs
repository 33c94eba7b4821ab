/*
 * Keeps a process-wide map from skill ID to ProjectileInfo in a static dictionary. Registering an
 * existing ID replaces its info, and looking up an unknown ID returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaProjectileInfoManager : MonoBehaviour
{
	static Dictionary<int, EvriViaUnit.ProjectileInfo> _skillProjectileInfoDict = new Dictionary<int, EvriViaUnit.ProjectileInfo>();

	public static EvriViaUnit.ProjectileInfo GetSkillProjectileInfo(int skillID)
	{
		EvriViaUnit.ProjectileInfo info = null;
		_skillProjectileInfoDict.TryGetValue(skillID, out info);

		return info;
	}

	public static void RegisterSkillProjectileInfo(int skillID, EvriViaUnit.ProjectileInfo info)
	{
		_skillProjectileInfoDict[skillID] = info;
	}

	public static void Clear()
	{
		_skillProjectileInfoDict.Clear();
	}
}
