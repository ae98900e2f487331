/*
 * A serializable language entry holding a name, a code, a SystemLanguage and a key-to-text map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Localization
{
	[Serializable]
	public class LanguageKeys
	{
		public string Name;
		public string Code;
		public SystemLanguage Language;
		public Dictionary<string, string> Values = new Dictionary<string, string>();

		/// <summary>
		/// Inserts or overwrites, so a repeated key keeps its last value.
		/// </summary>
		public void AddKeyValue(string key, string value)
		{
			if (!Values.ContainsKey(key))
                Values.Add(key, string.Empty);

            Values[key] = value;
		}
	}
}
