/*
 * Stores callback objects in a shared static table under integer handles, which callers keep to
 * later fetch or release the object.
 */
using System.Collections.Generic;

namespace EVDANO.Renrelia
{
	public class RENRELIACallbackHandler 
	{
		private static int handle = 0;

		private static Dictionary<int, object> callbackDic = new Dictionary<int, object>();

		public static int RegisterCallback(object callback)
		{
			if (callback != null)
			{
				callbackDic.Add (handle, callback);
				// Returns the current handle, then advances it, so handles go 0, 1, 2; freed
				// handles aren't reused.
				return handle++;
			}

			// Null is never stored; -1 signals it.
			return -1;
		}

		public static object GetCallback(int handle)
		{
			if (callbackDic.ContainsKey (handle)) {
				return callbackDic [handle];
			}

			return null;
		}

		public static void UnregisterCallback(int handle)
		{
			if (callbackDic.ContainsKey (handle)) {
				callbackDic.Remove (handle);
			}
		}
	}
}
