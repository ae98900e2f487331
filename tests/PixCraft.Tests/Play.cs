using System;
using System.IO;
using System.Text;
using PixCraft.Host;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PixCraft.Tests
{
    /// <summary>A game started through the host in its own data folder, as the README's start command does.</summary>
    public class Play
    {
        public Game Game { get; }
        public string DataPath { get; }
        public StringBuilder Log { get; } = new StringBuilder();

        /// <param name="seed">When given, the world is set up new with this seed, so its terrain is the same every run.</param>
        public Play(string world = "Test World", string dataPath = null, int? seed = null)
        {
            // A new temporary folder for each game, unless a folder is passed to restart on its
            // saved data.
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "pixcraft-" + Guid.NewGuid().ToString("N"));
            // Set before the game starts so it uses this folder; a process-wide variable, which is
            // why the assembly runs tests one at a time.
            Environment.SetEnvironmentVariable("PIXCRAFT_DATA", DataPath);
            // Cleared so each test sees only the errors of its own game.
            Engine.Errors.Clear();
            Game = new Game(world) { Output = line => Log.AppendLine(line) };
            Game.Start();
            if (seed != null)
            {
                JalleNor.PixCraft.World.NewWorldManager.SetupNewWorld(world);
                // The seed is stored as its 4 bytes, in the machine's byte order.
                File.WriteAllBytes(Path.Combine(JalleNor.PixCraft.World.NewWorldManager.WorldDataPath, "pixcraft.set"), BitConverter.GetBytes(seed.Value));
            }
        }

        /// <summary>Runs typed commands, one a line.</summary>
        public Play Run(params string[] commands)
        {
            foreach (var c in commands)
            {
                Game.Run(c);
            }
            // Returns itself so calls can be chained.
            return this;
        }

        /// <summary>The ground below the player's camera, if any.</summary>
        public static bool GroundBelowPlayer(out RaycastHit hit) =>
            Physics.Raycast(new Ray(Camera.main.transform.position + Vector3.up * 200, Vector3.down), out hit, 1000, 1 << MainScene.ChunkCameraLayer);
    }
}
