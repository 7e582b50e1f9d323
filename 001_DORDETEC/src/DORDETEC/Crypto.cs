/*
 * Computes lowercase hex MD5 digests of raw bytes, of UTF-8 strings, or of a set of string pairs,
 * and checks a pair set against a given digest. The pair overload copies the pairs and sorts them
 * by key. It then writes a header, each key and value with zero-byte separators, a footer and an
 * optional salt into one buffer, and hashes that buffer through the byte overload.
 * IsDictionarySignatureValid recomputes that digest and compares it as a string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using SimpleJson;

namespace DORDETEC
{
	public static class Crypto
	{
		private static readonly ComputeHashStringDictionaryComparer ComputeHashStringDictionaryComparerInstance = new ComputeHashStringDictionaryComparer();
		private static readonly byte[] HeaderBytes = Encoding.UTF8.GetBytes("SJS-HEAD");
		private static readonly byte[] SeparatorBytes = new byte[] { 0 };
		private static readonly byte[] FooterBytes = Encoding.UTF8.GetBytes("SJS-FOOT");

		public static string ComputeHashString(byte[] bytes)
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(bytes);
				return ToHexString(hash);
			}
		}

		public static string ComputeHashString(string str)
		{
			return ComputeHashString(Encoding.UTF8.GetBytes(str));
		}

		// this overload uses caller's collection directly, so he should
		// not modify it while executing this function.
		public static string ComputeHashString(
			IEnumerable<KeyValuePair<string, string>> dictionary,
			string salt = null)
		{
			// The pairs are copied into a local list so that sorting does not reorder the caller's
			// collection, and so that the digest does not depend on input order.
			var tempDictionary = new List<KeyValuePair<string, string>>(dictionary);
			// Only keys are compared, ordinally. For example, {"b":"2","a":"1"} is written as
			// header, "a", 0, "1", 0, "b", 0, "2", footer.
			tempDictionary.Sort(ComputeHashStringDictionaryComparerInstance);
			using (var memStream = new MemoryStream())
			{
				memStream.Write(HeaderBytes, 0, HeaderBytes.Length);
				for (int i = 0; i < tempDictionary.Count; i++)
				{
					// Separator comes between pairs and between each key and its value, so
					// {"ab":"c"} and {"a":"bc"} give different bytes.
					if (i > 0)
						memStream.Write(SeparatorBytes, 0, SeparatorBytes.Length);
					var curPair = tempDictionary[i];
					var keyBytes = Encoding.UTF8.GetBytes(curPair.Key);
					memStream.Write(keyBytes, 0, keyBytes.Length);
					memStream.Write(SeparatorBytes, 0, SeparatorBytes.Length);
					var valueBytes = Encoding.UTF8.GetBytes(curPair.Value);
					memStream.Write(valueBytes, 0, valueBytes.Length);
				}
				memStream.Write(FooterBytes, 0, FooterBytes.Length);
				// Null and empty salts both add no bytes, so they give the same digest as calling
				// without a salt.
				if (!string.IsNullOrEmpty(salt))
				{
					var saltBytes = Encoding.UTF8.GetBytes(salt);
					memStream.Write(saltBytes, 0, saltBytes.Length);
				}
				return ComputeHashString(memStream.ToArray());
			}
		}

		private class ComputeHashStringDictionaryComparer : IComparer<KeyValuePair<string, string>>
		{
			public int Compare(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
			{
				return string.Compare(x.Key, y.Key, StringComparison.Ordinal);
			}
		}

		public static bool IsDictionarySignatureValid(
			IEnumerable<KeyValuePair<string, string>> dictionary,
			string signature,
			string salt = null)
		{
			// Plain string equality is case-sensitive, so the signature must be in the same
			// lowercase hex form that ToHexString produces.
			return ComputeHashString(dictionary, salt) == signature;
		}

		private static string ToHexString(byte[] bytes)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
				sb.Append(bytes[i].ToString("x2"));
			return sb.ToString();
		}
	}
}
