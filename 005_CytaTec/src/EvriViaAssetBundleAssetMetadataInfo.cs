/*
 * Two-level string map: dict keys lead to ABInfo entries, each with its own string-to-string
 * assets map.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaAssetBundleAssetMetadataInfo
{
	public class ABInfo
	{
		public Dictionary<string, string> assets = new Dictionary<string, string>();
	}
	public Dictionary<string, ABInfo> dict = new Dictionary<string, ABInfo>();
}
