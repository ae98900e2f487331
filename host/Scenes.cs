using System.Linq;
using JalleNor.PixCraft.Scenes;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace PixCraft.Host
{
    /// <summary>
    /// The game's scenes, built in code as Unity would load them from the project.
    /// </summary>
    public static class Scenes
    {
        public const string WorldManager = "WorldManager";
        public const string Main = "Main";
        public const string LoadMainMenu = "LoadMainMenu";

        public static void Register()
        {
            Engine.RegisterScene(WorldManager, NewWorldManager.Setup);
            Engine.RegisterScene(LoadMainMenu, () => new GameObject("LoadMainMenuController", typeof(LoadMainMenuController)));
            Engine.RegisterScene(Main, MainScene.Build);
        }

        /// <summary>
        /// The WorldManager scene's choice (its UI is not part of the scripts): a saved world by name,
        /// else a new one; then NewWorldController goes on to the Main scene.
        /// </summary>
        public static void ChooseWorld(string name)
        {
            var saved = NewWorldManager.GetWorldNames().FirstOrDefault(w => string.Equals(w.Name.Trim(), name.Trim(), System.StringComparison.OrdinalIgnoreCase));
            if (saved.Name != null)
            {
                NewWorldManager.SetWorldToLoad(saved.Index, saved.Name);
            }
            else
            {
                NewWorldManager.SetupNewWorld(name);
            }
            new GameObject("NewWorldController", typeof(NewWorldController));
        }
    }
}
