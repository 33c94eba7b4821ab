/*
 * Keeps callbacks in a static map under handles from TalvovikUtil.CreateTransactionId, so they can
 * be fetched and removed later. A null callback still gets a handle but is not stored, and an
 * unknown handle reads as null.
 */
using System.Collections.Generic;

namespace CaldaNix.Internal
{
	internal class CallbackHandler
	{
		private static Dictionary<long, object> handlerDic = new Dictionary<long, object>();

		internal static long AddCallback(object callback)
		{
			long handle = TalvovikUtil.CreateTransactionId();

			if (callback != null && !handlerDic.ContainsKey(handle))
			{
				handlerDic.Add(handle, callback);
			}
			
			return handle;
		}

		public static object GetCallback(long handle)
		{
			if (handlerDic.ContainsKey(handle))
			{
				return handlerDic[handle];
			}

			return null;
		}

		public static void RemoveCallback(long handle)
		{
			if (handlerDic.ContainsKey(handle))
			{
				handlerDic.Remove(handle);
			}
		}
	}
}
