using System.Linq;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Villages;
using PixCraft.Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace PixCraft.Tests
{
    /// <summary>Issue 12: NPC, animal, scripting and sound jobs.</summary>
    public class Issue12Tests
    {
        private readonly ITestOutputHelper _out;
        public Issue12Tests(ITestOutputHelper o) { _out = o; }

        private static Play Start(string world)
        {
            var play = new Play(world).Run("world " + world, "wait");
            for (int i = 0; i < 10 && LevelCanvasController.Current.panelText.gameObject.activeSelf; i++) play.Run("press buttonNext");
            return play.Run("frames 20", "hold FlyUp 30");
        }

        /// <summary>An NPC made as a village makes it (NPCController.CreateNPC), standing 3 blocks from the player at the angle.</summary>
        private static NPC Near(NPCClassTypes type, AvatarTypes avatar, float angle = 0)
        {
            var npc = NPCController.Current.CreateNPC(avatar, type);
            npc.transform.position = Camera.main.transform.position + Quaternion.Euler(0, angle, 0) * new Vector3(0, 0, 3);
            return npc;
        }

        /// <summary>Aims at the NPC, presses talk; the first text shown, then reads on until the texts close.</summary>
        private static string Talk(Play play, NPC npc)
        {
            Camera.main.transform.LookAt(npc.transform.position);
            play.Run("frames 2", "press buttonActivateNPC", "frames 2");
            var first = Shown();
            for (int i = 0; i < 40 && JalleNor.PixCraft.Scripting.ScriptingController.Current.RunningScripts.Count > 0; i++)
            {
                play.Run(LevelCanvasController.Current.panelText.gameObject.activeSelf ? "press buttonNext" : "frames 1");
            }
            return first;
        }

        private static string Shown() => LevelCanvasController.Current.panelText.textTitle.text + ": " + LevelCanvasController.Current.panelText.textText.text;

        // Job 1: villagers stand idle, turn towards the player when aimed at and back when not.
        [Fact]
        public void VillagerTurnsTowardsThePlayerAndBack()
        {
            var play = Start("Villagers");
            var npc = (StandardPersonController)Near(NPCClassTypes.VillageMayor, AvatarTypes.VillageMayor);
            npc.MinIdleWaitTime = npc.MaxIdleWaitTime = 1;
            Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
            play.Run("frames 30");
            Assert.IsType<NPCStateIdle>(npc.CurrentState);
            Assert.Equal(AvatarTypes.VillageMayor, npc.Avatar.AvatarType);
            Assert.Contains(npc.Animator.State, new[] { "Idle_2", "Idle_3" });
            Assert.Equal(Vector3.forward, npc.transform.forward);

            Camera.main.transform.rotation = Quaternion.identity;
            play.Run("frames 15");
            Assert.Same(npc, WorldController.Current.CurrentlyTargetedNPC);
            Assert.True(Vector3.Dot(npc.transform.forward, Vector3.back) > 0.99f);
            Camera.main.transform.rotation = Quaternion.Euler(0, 90, 0);
            play.Run("frames 15");
            Assert.IsType<NPCStateIdle>(npc.CurrentState);
            Assert.True(Vector3.Dot(npc.transform.forward, Vector3.forward) > 0.99f);
            Assert.Empty(Engine.Errors);
        }
    
        // Job 2: talk: each villager says its text in the player's language and goes on; talk again starts no second conversation.
        [Fact]
        public void VillagersTalk()
        {
            var play = Start("Talk");
            var mayor = Near(NPCClassTypes.VillageMayor, AvatarTypes.VillageMayor, 0);
            var librarian = Near(NPCClassTypes.Librarian, AvatarTypes.Librarian, 120);
            var shopkeeper = Near(NPCClassTypes.Shopkeeper, AvatarTypes.Shopkeeper, 240);
            Camera.main.transform.rotation = Quaternion.identity;
            play.Run("frames 2", "press buttonActivateNPC");
            Assert.StartsWith("Village Mayor: Hello!", Shown());
            Assert.IsType<JalleNor.PixCraft.NPCs.States.VillageMayor.NPCStateVillageMayorOnActivate>(mayor.CurrentState);
            WorldController.Current.ActivateCurrentNPC();
            play.Run("frames 2");
            Assert.Single(JalleNor.PixCraft.Scripting.ScriptingController.Current.RunningScripts);
            for (int i = 0; i < 30 && LevelCanvasController.Current.panelText.gameObject.activeSelf; i++) play.Run("press buttonNext");
            play.Run("frames 15");
            Assert.False(mayor.IsActivated);

            JalleNor.PixCraft.Player.PlayerController.Current.PersistentPlayerProperties.Language = SystemLanguage.ChineseSimplified;
            Assert.StartsWith("村长: 欢迎您来我们村", Talk(play, mayor));
            JalleNor.PixCraft.Player.PlayerController.Current.PersistentPlayerProperties.Language = SystemLanguage.English;
            Assert.StartsWith("Librarian: Hello!", Talk(play, librarian));
            Assert.True(JalleNor.PixCraft.Library.LibraryController.Current.panelLibrary.gameObject.activeSelf);
            JalleNor.PixCraft.Library.LibraryController.Current.Show(false);
            Assert.StartsWith("Shopkeeper: Hi there!", Talk(play, shopkeeper));
            Assert.True(JalleNor.PixCraft.Shop.ShopController.Current.Panel.activeSelf);
            Assert.Empty(Engine.Errors);
        }
    
        // Job 3: the PixBot hovers over its village, says its text, and puts back a block of the village the player removed.
        [Fact]
        public void PixBotPutsBackARemovedVillageBlock()
        {
            var play = Start("PixBot");
            var chunk = WorldController.Current.GetChunkSafe(new ChunkKey(0, 0, 0));
            VillageController.Current.CreateVillageOnChunk(chunk);
            WorldController.Current.UpdateChunk(chunk, new Vector3(8, 8, 8));
            play.Game.FramesUntil(() => VillageController.Current.Villages.Count > 0 && !chunk.IsDirty, 200);
            play.Run("frames 40");
            var village = VillageController.Current.Villages.Single();
            var bot = village.NPCs.OfType<JalleNor.PixCraft.NPCs.States.PixBot.PixBotController>().Single();
            Assert.IsType<JalleNor.PixCraft.NPCs.States.PixBot.NPCStatePixBotIdle>(bot.CurrentState);
            Assert.InRange(bot.transform.position.y - chunk.CenterPosInWorldSpace.y - chunk.HighestYPos, 3, 5);
            Camera.main.transform.position = bot.transform.position + new Vector3(0, 0, -3);
            Assert.Equal("Pix Bot: Beep..", Talk(play, bot));
            Camera.main.transform.rotation = Quaternion.Euler(-90, 0, 0);

            var p = village.Pattern;
            int start = village.PatternStartingPointOnChunk;
            var (x, y, z) = Enumerable.Range(0, 256 * p.Height).Select(i => (x: i % 16, y: i / 256, z: i / 16 % 16)).First(b => p.Pattern[b.x][b.y][b.z].BlockType == BlockTypes.Ground);
            int key = chunk.Blocks[x, y + start, z].BlockKey;
            // The player removes a village block (the calls RemoveBlockAtCurrentPosition makes).
            chunk.RemoveNewBlockAt(x, y + start, z, null, null, null, null, null, null, null, null);
            WorldController.Current.UpdateChunk(chunk, new Vector3(x, y + start, z));
            Assert.True(play.Game.FramesUntil(() => bot.CurrentState is JalleNor.PixCraft.NPCs.States.PixBot.NPCStatePixBotFixBlockPattern, 200));
            play.Run("frames 2");
            Assert.True(bot.LaserLine.enabled);
            Assert.Contains(bot.LaserSound, bot.AudioSource.Played);
            Assert.NotNull(WorldController.Current.PixBotRegenerateCubeHighlighter);

            Assert.True(play.Game.FramesUntil(() => p.GetFirstDifference(chunk, start) == null, 400));
            Assert.Equal(key, chunk.Blocks[x, y + start, z].BlockKey);
            play.Run("frames 2");
            Assert.IsType<JalleNor.PixCraft.NPCs.States.PixBot.NPCStatePixBotIdle>(bot.CurrentState);
            Assert.False(bot.LaserLine.enabled);
            Assert.Null(WorldController.Current.PixBotRegenerateCubeHighlighter);
            Assert.Empty(Engine.Errors);
        }
    
        // Job 4: the sheep decides, turns and walks by itself, and stops at a block in its way (or its destination).
        [Fact]
        public void SheepWalksAndStopsAtABlock()
        {
            var play = Start("Sheep");
            var sheep = Object.FindObjectOfType<JalleNor.PixCraft.NPCs.Animals.Implementations.SheepController>();
            Assert.True(Physics.Raycast(new Ray(sheep.transform.position + Vector3.up, Vector3.down), out RaycastHit ground, 1.1f, sheep.GroundColliderLayer));
            // The sheep is put on the highest ground near the player, where nothing blocks its way at first.
            var peak = WorldController.Current.Chunks.Values.Where(c => c.IsGenerated && c.Position.y == 0)
                .SelectMany(c => Enumerable.Range(0, 256).Select(i => c.LocalPositionToWorldPosition(new Vector3(i % 16 + 0.5f, Enumerable.Range(0, 128).Last(y => !c.Blocks[i % 16, y, i / 16].IsBlockEmpty) + 1, i / 16 + 0.5f))))
                .OrderBy(v => -v.y).First();
            sheep.transform.position = peak + Vector3.up;
            sheep.State = JalleNor.PixCraft.NPCs.Animals.Implementations.SheepController.States.Idle;
            sheep.MoveToPosition = false;

            Assert.True(play.Game.FramesUntil(() => sheep.MoveToPosition, 200));
            var ahead = sheep.MoveToPositionLocation - sheep.transform.position;
            ahead.y = 0;
            Assert.InRange(Quaternion.Angle(sheep.transform.rotation, Quaternion.LookRotation(ahead)), 0, 3);
            var from = sheep.transform.position;
            play.Run("frames 10");
            Assert.Equal(0.2f, Vector3.Distance(new Vector3(from.x, 0, from.z), new Vector3(sheep.transform.position.x, 0, sheep.transform.position.z)), 2);

            Assert.True(play.Game.FramesUntil(() => !sheep.MoveToPosition, 400));
            var left = sheep.TravelToDestinationPoint_DestinationPoint - sheep.transform.position;
            left.y = 0;
            Assert.True(left.magnitude <= 0.5f || Physics.Raycast(new Ray(sheep.transform.position + sheep.CapsuleCollider.center, ahead), 10, sheep.ColliderLayer));
            Assert.Empty(Engine.Errors);
        }
    
        // Job 5: a new game version shows the welcome text once, a line at a time, and the script ends.
        [Fact]
        public void WelcomeTextShowsOnceForANewVersion()
        {
            var play = new Play("Welcome").Run("world Welcome", "wait");
            Assert.Equal("Welcome to Pix Craft!: Welcome to this version of PixCraft!", Shown());
            play.Run("press buttonNext");
            Assert.Equal("Welcome to Pix Craft!: Build, mine and explore the villages of your world.", Shown());
            for (int i = 0; i < 5 && LevelCanvasController.Current.panelText.gameObject.activeSelf; i++) play.Run("press buttonNext");
            play.Run("frames 2");
            Assert.Empty(JalleNor.PixCraft.Scripting.ScriptingController.Current.RunningScripts);
            Assert.Equal(Application.version, JalleNor.PixCraft.Player.PlayerController.Current.PersistentPlayerProperties.InstalledGameVersion);
            Assert.Empty(Engine.Errors);

            play.Run("press buttonMenu", "press buttonSaveAndExit");
            play.Game.FramesUntil(() => Engine.ActiveScene == Scenes.WorldManager);
            play.Run("world Welcome", "wait", "frames 5");
            Assert.False(LevelCanvasController.Current.panelText.gameObject.activeSelf);
        }

        /// <summary>A script action that is done after its second update, noting each update.</summary>
        private class Step : JalleNor.PixCraft.Scripting.IScriptAction
        {
            public System.Collections.Generic.List<string> Log;
            public string Name;
            private int _updates;
            public void Reset() => _updates = 0;
            public bool Update() { Log.Add(Name); return ++_updates == 2; }
        }

        private class Steps : JalleNor.PixCraft.Scripting.Script
        {
            public System.Collections.Generic.List<JalleNor.PixCraft.Scripting.IScriptAction> List = new();
            public override System.Collections.Generic.List<JalleNor.PixCraft.Scripting.IScriptAction> Actions => List;
        }

        // Job 5 rules: the welcome text in the player's language; actions run in order, one at a time, each until done;
        // a script is refused while it runs.
        [Fact]
        public void ScriptsRunActionsInOrderAndRefuseASecondRun()
        {
            var play = new Play("Rules");
            PlayerPrefs.SetInt("Language", (int)SystemLanguage.ChineseSimplified);
            play.Run("world Rules", "wait");
            Assert.Equal("Welcome to Pix Craft!: 欢迎来到新版本的 PixCraft！", Shown());
            for (int i = 0; i < 5 && LevelCanvasController.Current.panelText.gameObject.activeSelf; i++) play.Run("press buttonNext");

            var log = new System.Collections.Generic.List<string>();
            var steps = new Steps();
            steps.List.AddRange(new[] { "a", "b" }.Select(n => new Step { Log = log, Name = n }));
            JalleNor.PixCraft.Scripting.ScriptingController.Current.RunScript(steps);
            play.Run("frames 6");
            Assert.Equal(new[] { "a", "a", "b", "b" }, log);
            Assert.True(steps.IsComplete);

            var door = new JalleNor.PixCraft.Scripting.Scripts.ScriptStandardDoor();
            Assert.True(door.Setup(new GameObject("door", typeof(Animator)).GetComponent<Animator>(), false, null, null));
            JalleNor.PixCraft.Scripting.ScriptingController.Current.RunScript(door);
            Assert.False(door.Setup(door.OpenDoor.Animator, true, null, null));
            play.Run("frames 4");
            Assert.True(door.OpenDoor.Animator.GetBool("Open"));
            Assert.True(door.Setup(door.OpenDoor.Animator, true, null, null));
            Assert.Empty(Engine.Errors);
        }
    
        // Job 6: background music, the jump sound, the biome's rain loop and the mute options.
        [Fact]
        public void SoundsPlayAndObeyTheMuteOptions()
        {
            var play = new Play("Sounds").Run("world Sounds", "wait");
            for (int i = 0; i < 10 && LevelCanvasController.Current.panelText.gameObject.activeSelf; i++) play.Run("press buttonNext");
            var sound = JalleNor.PixCraft.Player.PlayerScopeSoundController.Current;
            Assert.True(sound.AudioSourceMusic.isPlaying);
            Assert.Contains(sound.AudioSourceMusic.clip, sound.Music);
            play.Run("frames 20", "press buttonJump");
            Assert.Contains(sound.JumpSound, sound.AudioSourceSfx.Played);
            sound.CurrentBiome.SetIsRaining(true);
            sound.UpdateBiomeLoopingSounds();
            Assert.True(sound.AudioSourceWeatherLooping.isPlaying && sound.AudioSourceWeatherLooping.clip == sound.WeatherRainSound);
            play.Run("press buttonMenu", "press buttonSFXOff", "press buttonBGMOff");
            Assert.True(sound.AudioSourceSfx.mute && sound.AudioSourceWeatherLooping.mute && sound.AudioSourceMusic.mute);
            play.Run("press buttonSFXOn");
            Assert.False(sound.AudioSourceSfx.mute);
            Assert.True(sound.AudioSourceMusic.mute);
            Assert.Empty(Engine.Errors);
        }
    }
}
