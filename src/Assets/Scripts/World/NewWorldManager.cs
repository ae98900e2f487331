 using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    /// <summary>
    /// Keeps the world list file, with one "index=name" line per world. The index picks the folder
    /// under Worlds.
    /// </summary>
    public static class NewWorldManager 
    {
        public static string CurrentWorldName { get; private set; }

        public static int CurrentWorldIndex { get; private set; }

        public static string BaseWorldDataPath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, "Worlds");
            }
        }

        public static string WorldDataPath
        {
            get
            {
                // Follows CurrentWorldIndex, which is 0 until a world is set, giving Worlds/0.
                return Path.Combine(BaseWorldDataPath, CurrentWorldIndex.ToString());
            }
        }

        private static string WorldListFileName
        {
            get
            {
                return "worldlist.dat";
            }
        }

        private static string WorldListFilePath
        {
            get
            {
                return Path.Combine(Application.persistentDataPath, WorldListFileName);
            }
        }

        public struct WorldData
        {
            public string Name;
            public int Index;

            public WorldData(string name, int index)
            {
                Name = name;
                Index = index;
            }
        }

        /// <summary>
        /// Runs only when the list file is missing. The empty file must exist first, because
        /// SetupNewWorld reads it and File.ReadAllLines throws on a missing file.
        /// </summary>
        public static void Setup()
        {
            if (File.Exists(WorldListFilePath) == false)
            {
                using (StreamWriter stream = File.CreateText(WorldListFilePath))
                {
                }

                SavePreviousWorldIntoNewFormat();
            }
        }

        /// <summary>
        /// Returns false if the name is already listed, and then leaves the current world
        /// unchanged. On success the new world becomes current and its folder exists.
        /// </summary>
        public static bool SetupNewWorld(string worldName)
        {
            //add the world name to the world list
            if (!AddWorldToList(worldName))
            {
                return false;
            }

            //get the world index from the list
            int index = GetWorldIndexFromList(worldName);

            SetWorldToLoad(index, worldName);

            if (!Directory.Exists(WorldDataPath))
            {
                //create the directory for world data
                Directory.CreateDirectory(WorldDataPath);
            }
            return true;
        }

        public static void SetWorldToLoad(int index, string worldName)
        {
            CurrentWorldName = worldName;
            CurrentWorldIndex = index;
        }

        public static List<WorldData> GetWorldNames()
        {
            List<WorldData> result = new List<WorldData>();

            // Every line is returned as an entry, malformed ones included.
            string[] allLines = File.ReadAllLines(WorldListFilePath);

            //string format to store in world list "#=Some World Name"
            //Where '#' is the index of the world name.
            //That is how the world will be stored in the file system 
            //(e.g. 1 == "...AppData/Worlds/1/...". 

            foreach (string line in allLines)
            {
                string name = GetWorldNameFromLine(line);
                int index = GetWorldIndexFromLine(line);

                result.Add(new WorldData(name, index));
            }

            return result;
        }

        private static bool AddWorldToList(string worldName)
        {
            int index = GetWorldIndexFromList(worldName);
            if (index > -1)
            {
                return false;
            }

            //Read all the lines in the text file and figure out what ID the new world name should have.
            string[] allLines = File.ReadAllLines(WorldListFilePath);
            // The new index is the line count plus one, so the first world is 1, and 2 lines give
            // 3. Blank lines count too. Indexes stay unique only while no line is removed.
            int newIndex = allLines.Length + 1;
            using (StreamWriter w = File.AppendText(WorldListFilePath))
            {
                w.WriteLine(string.Format("{0}={1}", newIndex, worldName));
            }

            return true;
        }

        private static int GetWorldIndexFromList(string worldName)
        {
            string[] allLines = File.ReadAllLines(WorldListFilePath);
            foreach (string line in allLines)
            {
                string lineWorldName = GetWorldNameFromLine(line);
                lineWorldName = lineWorldName.Trim().ToLower();
                // Matching trims and ignores case, so " my world" matches "My World".
                if (lineWorldName.Equals(worldName.Trim().ToLower(), System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetWorldIndexFromLine(line);
                }
            }

            return -1;
        }

        /// <summary>
        /// The name is everything after the first '=', so names may contain '='. A line without '='
        /// yields the whole line.
        /// </summary>
        private static string GetWorldNameFromLine(string line)
        {
            int equalIndex = line.IndexOf('=');
            return line.Substring(equalIndex + 1);
        }

        /// <summary>
        /// The index is the text before the first '='. TryParse sets value to 0 on failure, so
        /// "abc=x" gives 0, not -1.
        /// </summary>
        private static int GetWorldIndexFromLine(string line)
        {
            string[] parts = line.Split('=');
            int value = -1;
            int.TryParse(parts[0], out value);
            return value;
        }

        private static void SavePreviousWorldIntoNewFormat()
        {
            //assume the existing save stuff should be put into the "My World" world

            //create the new world folder and such for the default "My World" world
            if (SetupNewWorld("My World"))
            {
                //this series of commands assumes that all files in Application.persistentDataPath are actually world files.
                //copy the previous world file into the new base world directory
                string[] files = Directory.GetFiles(Application.persistentDataPath);
                // Directory.GetFiles lists top-level files only, so the Worlds folder itself is
                // not copied.
                foreach (string fullFilePath in files)
                {
                    string fileName = Path.GetFileName(fullFilePath);
                    // The list file stays in the base path. File.Copy throws if the target file
                    // already exists.
                    if (!fileName.Equals(WorldListFileName))
                    {
                        File.Copy(fullFilePath, Path.Combine(WorldDataPath, fileName));
                    }
                }
            }
            else
            {
                //should only happen if world named "My World" already exists. which is odd.
                Debug.LogError("Failed to create the default 'My World' world.");
            }
        }
    }
}
