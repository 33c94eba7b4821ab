/*
 * Stores crc, size and revision per path in a dictionary that dict hands out by reference, so
 * callers can change it; Combine merges in another instance's entries, optionally prefixed with a
 * root directory.
 */
using UnityEngine;
using System.Collections.Generic;

public class EvriViaAssetBundleVersionInfo
{
	public struct ABInfo {
		public uint   crc;
		public long size;
		public long revision;
	}
	
	public long revision = 0;
	private Dictionary<string, ABInfo> _dict = new Dictionary<string, ABInfo>();

	public Dictionary<string, ABInfo> dict {
		get { return _dict; }
	}
	
	public void Combine(EvriViaAssetBundleVersionInfo other, string rootDir) {
		if (other == null) {
			return;
		}
		foreach(var pair in other._dict) {
			var path = pair.Key;
			if (!string.IsNullOrEmpty(rootDir)) {
				path = string.Format("{0}/{1}", rootDir, path);
			}

			// Entries already here win: with rootDir "res", other's "a" is added as "res/a" only
			// if that path is absent.
			if (!_dict.ContainsKey(path)) {
				_dict[path] = pair.Value;
			}
		}
	}
}
