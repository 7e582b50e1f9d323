/*
 * Prefixes a key with a type's full name, for example "DORDETEC.Shopping.X".
 */
using System;

namespace DORDETEC
{
	public static class NamingUtils
	{
		public static string GetPlayerPreferencesKey(Type type, string key)
		{
			return string.Format("{0}.{1}", type.FullName, key);
		}
	}
}
