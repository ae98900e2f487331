using System;
using System.Collections.Generic;
using System.IO;
using JalleNor.PixCraft.Player;
using UnityEngine;

namespace JalleNor.PixCraft.Localization
{
    /// <summary>
    /// Gives the game's strings in the game language. They are read from a tab-separated file shipped
    /// beside the game's code: a header row ("key", then one SystemLanguage name per column) and one row per key.
    /// A string missing in the game language falls back to English, a missing key to the key itself.
    /// </summary>
    public class LocalizationController : MonoBehaviour
    {
        public static LocalizationController Current;

        public string FileName = "Localization.tsv";

        private List<LanguageKeys> _languages;
        private PersistentPlayerProperties _playerProperties = new PersistentPlayerProperties();

        private List<LanguageKeys> Languages
        {
            get
            {
                if (_languages == null)
                {
                    _languages = Load();
                }
                return _languages;
            }
        }

        public string GetValue(string key)
        {
            string value;
            if (TryGetValue(GetGameLanguage(), key, out value) || TryGetValue(SystemLanguage.English, key, out value))
            {
                return value;
            }
            return key;
        }

        /// <summary>
        /// The language the player chose, or the system's language if none was chosen.
        /// </summary>
        public SystemLanguage GetGameLanguage()
        {
            SystemLanguage language = _playerProperties.Language;
            return language == SystemLanguage.Unknown ? Application.systemLanguage : language;
        }

        private bool TryGetValue(SystemLanguage language, string key, out string value)
        {
            LanguageKeys keys = Languages.Find(l => l.Language == language);
            value = null;
            return keys != null && keys.Values.TryGetValue(key, out value);
        }

        private List<LanguageKeys> Load()
        {
            string folder = Path.GetDirectoryName(typeof(LocalizationController).Assembly.Location);
            string[] lines = File.ReadAllLines(Path.Combine(folder, FileName));
            string[] header = lines[0].Split('\t');

            var languages = new List<LanguageKeys>();
            for (int column = 1; column < header.Length; column++)
            {
                languages.Add(new LanguageKeys { Name = header[column], Language = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), header[column]) });
            }

            for (int row = 1; row < lines.Length; row++)
            {
                string[] cells = lines[row].Split('\t');
                for (int column = 1; column < cells.Length && column < header.Length; column++)
                {
                    if (cells[column].Length > 0)
                    {
                        languages[column - 1].AddKeyValue(cells[0], cells[column]);
                    }
                }
            }
            return languages;
        }

        private void Awake()
        {
            Current = this;
        }
    }
}
