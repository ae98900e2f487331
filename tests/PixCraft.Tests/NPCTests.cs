using System;
using System.Text.RegularExpressions;
using System.Linq;
using JalleNor.PixCraft.NPCs;
using JalleNor.PixCraft.NPCs.Animals.Implementations;
using JalleNor.PixCraft.NPCs.States;
using JalleNor.PixCraft.NPCs.States.PixBot;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using JalleNor.PixCraft.World.Villages;
using PixCraft.Host;
using UnityEngine;
using Xunit;
using C = JalleNor.PixCraft.NPCs.NPCClassTypes;
using A = JalleNor.PixCraft.NPCs.AvatarTypes;

namespace PixCraft.Tests;

// NPC, animal, scripting and sound jobs; each ends with no errors from their scripts (streaming: WorldTests).
public class NPCTests : IDisposable
{
	Play _play;
	static PanelText Panel => LevelCanvasController.Current.panelText;
	static string Shown() => Panel.textTitle.text + ": " + Panel.textText.text;
	static Transform Eye => Camera.main.transform;
	static WorldController World => WorldController.Current;

	/// <summary>
	/// Runs after each test: only errors whose stack trace names NPC, scripting, village or sound
	/// code fail it. The empty string turns a null stack trace into "" for the match.
	/// </summary>
	public void Dispose() => Assert.DoesNotContain(Engine.Errors, e => Regex.IsMatch(e.StackTrace + "", @"NPCs\.|Scripting\.|Villages\.|Sound"));
	void Run(params string[] commands) => _play.Run(commands);
	/// <summary>
	/// Gives up after 400 frames and returns false.
	/// </summary>
	bool Until(Func<bool> condition) => _play.Game.FramesUntil(condition, 400);

	void Start(string world, bool fly = true)
	{
		_play = new Play(world).Run("world " + world, "wait");
		Read();
		// Sixty frames of flying up lift the player off the ground.
		Run("frames 20", fly ? "hold FlyUp 60" : "");
		// Facing +z, so Near with angle 0 puts the NPC straight ahead.
		Eye.rotation = Quaternion.identity;
	}

	void Read()
	{
		// At most 40 steps: Next while a text is shown, else one frame, until no script runs.
		for (int i = 0; i < 40 && ScriptingController.Current.RunningScripts.Any(); i++) Run(Panel.gameObject.activeSelf ? "press buttonNext" : "frames 1");
	}

	// An NPC as villages make them, 3 blocks off.
	static NPC Near(C type, A avatar, float angle = 0)
	{
		var npc = NPCController.Current.CreateNPC(avatar, type);
		// Three blocks from the eye, turned by angle around the vertical; 120 and 240 keep later
		// NPCs apart from the first.
		npc.transform.position = Eye.position + Quaternion.Euler(0, angle, 0) * Vector3.forward * 3;
		return npc;
	}

	// Aims at the NPC, presses talk: the first text; reads on.
	string Talk(NPC npc)
	{
		Eye.LookAt(npc.transform.position);
		Run("frames 2", "press buttonActivateNPC", "frames 2");
		var text = Shown();
		Read();
		return text;
	}

	// Villagers stand idle, turn to the player when aimed at, and back.
	[Fact]
	public void VillagerTurnsToThePlayerAndBack()
	{
		Start("Villagers");
		var npc = (StandardPersonController)Near(C.VillageMayor, A.VillageMayor);
		// A wait of 1 lets an idle animation start within the 30 frames.
		npc.MinIdleWaitTime = npc.MaxIdleWaitTime = 1;
		// Looking along +x, so the NPC is not aimed at.
		Eye.rotation = Quaternion.Euler(0, 90, 0);
		Run("frames 30");
		Assert.StartsWith("Idle_", npc.Animator.State);
		Eye.rotation = Quaternion.identity;
		Run("frames 15");
		// The player is on the NPC's -z side, so facing it means forward.z near -1.
		Assert.True(World.CurrentlyTargetedNPC == npc && npc.transform.forward.z < -0.99f);
		Eye.rotation = Quaternion.Euler(0, 90, 0);
		Run("frames 15");
		// Once no longer aimed at, it goes idle and faces +z again.
		Assert.True(npc.CurrentState is NPCStateIdle && npc.transform.forward.z > 0.99f);
	}

	// Villagers talk in the player's language; talk again starts no 2nd talk.
	[Fact]
	public void VillagersTalk()
	{
		Start("Talk");
		PlayerController.Current.PersistentPlayerProperties.Language = SystemLanguage.ChineseSimplified;
		Near(C.VillageMayor, A.VillageMayor);
		Run("frames 2", "press buttonActivateNPC");
		Assert.StartsWith("村长: 欢迎您来我们村", Shown());
		// A second activation while the talk runs must start no second script.
		World.ActivateCurrentNPC();
		Assert.Single(ScriptingController.Current.RunningScripts);
		Read();
		Assert.StartsWith("图书管理员: 欢迎光临", Talk(Near(C.Librarian, A.Librarian, 120)));
		Assert.StartsWith("店主: 欢迎光临", Talk(Near(C.Shopkeeper, A.Shopkeeper, 240)));
	}

	// The PixBot hovers over its village, talks, and puts back a removed block.
	[Fact]
	public void PixBotPutsBackARemovedBlock()
	{
		Start("PixBot");
		var chunk = World.GetChunkSafe(new ChunkKey(0, 0, 0));
		VillageController.Current.CreateVillageOnChunk(chunk);
		Run("frames 40");
		var village = VillageController.Current.Villages.Single();
		var bot = village.NPCs.OfType<PixBotController>().Single();
		// Hovers 3 to 5 above the chunk's highest block, measured in world space.
		Assert.InRange(bot.transform.position.y - chunk.CenterPosInWorldSpace.y - chunk.HighestYPos, 3, 5);
		Eye.position = bot.transform.position - Vector3.forward * 3;
		Assert.Equal("Pix Bot: Beep..", Talk(bot));
		Eye.rotation = Quaternion.Euler(-90, 0, 0);
		// Pattern is indexed [x][layer][z]; index n walks x first, so n = 18 gives x 2, z 1. Layer
		// 0 is the village's starting row.
		int y = village.PatternStartingPointOnChunk, n = 0;
		while (village.Pattern.Pattern[n % 16][0][n / 16].BlockType != BlockTypes.Ground) n++;
		// The block's key is kept to check that the bot puts back the same block.
		int x = n % 16, z = n / 16, key = chunk.Blocks[x, y, z].BlockKey;
		// The player removes it, as RemoveBlockAtCurrentPosition does.
		chunk.RemoveNewBlockAt(x, y, z, null, null, null, null, null, null, null, null);
		World.UpdateChunk(chunk, new Vector3(x, y, z));
		Assert.True(Until(() => bot.CurrentState is NPCStatePixBotFixBlockPattern));
		Run("frames 2");
		// While fixing, the laser line, the highlighter and the laser sound are all on.
		Assert.True(bot.LaserLine.enabled && World.PixBotRegenerateCubeHighlighter && bot.AudioSource.Played.Contains(bot.LaserSound));
		Assert.True(Until(() => chunk.Blocks[x, y, z].BlockKey == key));
		Run("frames 2");
		Assert.True(bot.CurrentState is NPCStatePixBotIdle && !bot.LaserLine.enabled && !World.PixBotRegenerateCubeHighlighter);
		Assert.Single(bot.AudioSource.Played, c => c == bot.LaserSound); // fired once, not each frame
	}

	// The sheep, from where the scene stands it, decides, turns, walks, stops at a block in its way (or its goal).
	[Fact]
	public void SheepWalksAndStops()
	{
		// Seed 7 and no wait, so the sheep's start and choice of goal are the same every run.
		_play = new Play("Sheep", seed: 7).Run("world Sheep");
		var sheep = UnityEngine.Object.FindObjectOfType<SheepController>();
		var t = sheep.transform;
		Assert.True(Until(() => sheep.MoveToPosition));
		// The height is dropped so the angle compares only the horizontal heading.
		var (from, ahead) = (t.position, sheep.MoveToPositionLocation - t.position);
		ahead.y = 0;
		Assert.True(from.x == 14 && from.z == 14 && Vector3.Angle(t.forward, ahead) < 3);
		Run("frames 10");
		// Ten frames of walking cover 0.2 on the ground, to two decimals.
		Assert.Equal(0.2f, new Vector2(t.position.x - from.x, t.position.z - from.z).magnitude, 2);
		Assert.True(Until(() => !sheep.MoveToPosition));
		var left = sheep.TravelToDestinationPoint_DestinationPoint - t.position;
		// It stops within 0.5 of its goal, or because a block lies within 1 ahead on its collider
		// layer.
		Assert.True(new Vector2(left.x, left.z).magnitude <= 0.5f || Physics.Raycast(t.position + sheep.CapsuleCollider.center, ahead, 1, sheep.ColliderLayer));
	}

	// The welcome text, in the player's language, once; rules: actions in order, one a frame; a running script is refused.
	[Fact]
	public void WelcomeTextOnceAndScriptRules()
	{
		_play = new Play("Welcome");
		// Set before the world loads, so the welcome text comes in that language; only its body
		// changes, the title stays as written.
		PlayerPrefs.SetInt("Language", (int)SystemLanguage.ChineseSimplified);
		Run("world Welcome", "wait");
		Assert.Equal("Welcome to Pix Craft!: 欢迎来到新版本的 PixCraft！", Shown());
		Read();
		Run("press buttonMenu", "press buttonSaveAndExit");
		Until(() => Engine.ActiveScene == Scenes.WorldManager);
		Run("world Welcome", "wait", "frames 5");
		// The second load shows no welcome text: it is shown once per world.
		Assert.False(Panel.gameObject.activeSelf);
		var door = new JalleNor.PixCraft.Scripting.Scripts.ScriptStandardDoor();
		var a = new GameObject("door", typeof(Animator)).GetComponent<Animator>();
		Assert.True(door.Setup(a, false, null, null));
		ScriptingController.Current.RunScript(door);
		// While the door script runs, a new Setup is refused.
		Assert.False(door.Setup(a, true, null, null));
		Run("frames 1");
		// Script actions run one a frame, so one frame is not yet enough for the door to open.
		Assert.False(a.GetBool("Open"));
		Run("frames 3");
		Assert.True(a.GetBool("Open") && door.Setup(a, true, null, null));
	}

	// Music, the jump sound, the rain loop and the mute options.
	[Fact]
	public void SoundsPlayAndObeyMute()
	{
		Start("Sounds", false);
		var sound = PlayerScopeSoundController.Current;
		var (music, rain) = (sound.AudioSourceMusic, sound.AudioSourceWeatherLooping);
		Assert.True(music.isPlaying && sound.Music.Contains(music.clip));
		Run("press buttonJump");
		Assert.Contains(sound.JumpSound, sound.AudioSourceSfx.Played);
		var above = Eye.position; // under water, rain starting keeps the water loop; back above it, the rain plays
		JalleNor.PixCraft.Controllers.CameraController.Current.SetIsFlying(true);
		Eye.position = new Vector3(above.x, World.WaterLevelYPos - World.ChunkYPos, above.z);
		Run("frames 1");
		sound.CurrentBiome.SetIsRaining(true);
		// Called directly so the looping sound changes without waiting for its own update.
		sound.UpdateBiomeLoopingSounds();
		Assert.True(rain.isPlaying && rain.clip == sound.UnderWaterSound);
		Eye.position = above;
		Run("frames 1");
		Assert.True(rain.isPlaying && rain.clip == sound.WeatherRainSound);
		Run("press buttonMenu", "press buttonSFXOff", "press buttonBGMOff");
		Assert.True(sound.AudioSourceSfx.mute && rain.mute && music.mute);
		Run("press buttonSFXOn");
		// SFX on leaves the music muted: the two options are separate.
		Assert.True(!sound.AudioSourceSfx.mute && music.mute);
	}
}
