/*
 * Plays the player's sound effects, weather loops and background music through four AudioSources,
 * and is reached through the static Current that Awake sets. Gameplay and UI code call the Play
 * methods, which fire one-shot clips on the SFX source. SetBiome, rain and the underwater methods
 * decide which single clip runs on the weather looping source, and that source's clip doubles as
 * the record of what is looping. Start applies the player's saved mute settings, so
 * PlayerController.Current must already be set, then starts a coroutine that keeps music playing.
 */
using JalleNor.PixCraft.Items;
using JalleNor.PixCraft.Scenes;
using JalleNor.PixCraft.World.Biomes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalleNor.PixCraft.Player
{
    public class PlayerScopeSoundController : MonoBehaviour
    {
        #region "Public: Fields"

        //Persistent singleton
        public static PlayerScopeSoundController Current;

        //Audio
        public AudioSource AudioSourceSfx;
        /// <summary>
        /// Carries at most one looping clip at a time, either UnderWaterSound or WeatherRainSound;
        /// other methods compare its clip against these to tell which loop is active, so the clip
        /// must be set to null whenever the loop is stopped.
        /// </summary>
        public AudioSource AudioSourceWeatherLooping;
        /// <summary>
        /// One-shot weather and biome sounds such as bird chirps and non-looping rain;
        /// PlayUnderWaterSound stops whatever it is playing.
        /// </summary>
        public AudioSource AudioSourceWeatherSfx;
        /// <summary>
        /// SetMuteSFX saves and restores this source's mute flag, so muting effects leaves the
        /// music as it was.
        /// </summary>
        public AudioSource AudioSourceMusic;
        public AudioClip JumpSound;
        public AudioClip PlaceBlockSound;
        public AudioClip DestroyBlockSound;
        public AudioClip MineWoodSound;
        public AudioClip PlaceItemSound;
        public AudioClip RecallItemSound;
        public AudioClip GiveItemSound;
        public AudioClip GiveNoItemSound;
        public AudioClip GameStartedSound;
        public AudioClip GameSavedSound;
        public AudioClip UIClickButtonSound;
        public AudioClip UIClosePanelSound;
        public AudioClip UIMessageSent;
        public AudioClip UIMessageNotSent;
        public AudioClip UIRecalculateLightingSound;
        public AudioClip UICoinTransactionSound;
        public AudioClip UIItemIncreaseSound;
        public AudioClip UIItemDecreaseSound;
        public AudioClip UILowTapSound;
        public AudioClip UIBookOpenSound;
        public AudioClip UIBookCloseSound;
        public AudioClip UIChangePageSound;
        public AudioClip UIChangeSelectedItemSound;
        public AudioClip UIMapPaperWrittenSound;
        public AudioClip UnderWaterSound;
        public AudioClip WeatherRainSound;
        /// <summary>
        /// The five chirp clips are chosen from at random by PlayRandomBiomeBirdChirpSound.
        /// </summary>
        public AudioClip BiomeBirdChirp1Sound;
        public AudioClip BiomeBirdChirp2Sound;
        public AudioClip BiomeBirdChirp3Sound;
        public AudioClip BiomeBirdChirp4Sound;
        public AudioClip BiomeBirdChirp5Sound;

        //Music
        public List<AudioClip> Music;

        //Current
        public BiomeController CurrentBiome;
        /// <summary>
        /// PlayUnderWaterSound sets this and StopUnderWaterSound clears it; while it is true
        /// PlayRandomBiomeSound plays nothing.
        /// </summary>
        public bool IsUnderWater = false;
        #endregion

        #region "Unity Events"

        /// <summary>
        /// Unity runs every Awake in a scene before any Start, so Current is assigned before other
        /// components' Start methods can use it.
        /// </summary>
        public void Awake()
        {
            //Persistent singleton
            Current = this;
        }

        /// <summary>
        /// Each setter gets the negation of the saved on flag, so a stored AudioSFXOn of true
        /// becomes SetMuteSFX(false).
        /// </summary>
        public void Start()
        {
            //Mute / un-mute
            SetMuteSFX(!PlayerController.Current.PersistentPlayerProperties.AudioSFXOn);
            SetMuteBGM(!PlayerController.Current.PersistentPlayerProperties.AudioBGMOn);

            //Select BGM track
            StartCoroutine("SelectBGMTrack");
        }
        #endregion

        #region "Public: Methods"

        //Biome
        public void SetBiome(BiomeController biome)
        {
            //Does biome already exist?
            if (CurrentBiome == null && biome == null)
                return;
            else if (CurrentBiome != null && biome != null && CurrentBiome.BiomeId == biome.BiomeId)
                return;

            //Set with new info
            CurrentBiome = biome;

            //Any biome?
            if (CurrentBiome == null)
            {
                //No biome
                StopWeatherSoundLooping();
                // UpdateBiomeLoopingSounds is not needed here, because with CurrentBiome null it
                // would return at once.
                return;
            }


            //update the looping sounds of this biome
            UpdateBiomeLoopingSounds();
        }

        //Sounds
        public void PlaySound(AudioClip sound)
        {
            // PlayOneShot lets several clips overlap on the one SFX source instead of replacing
            // its clip; every Play method below does the same with its own field.
            AudioSourceSfx.PlayOneShot(sound);
        }

        public void PlayJumpSound()
        { AudioSourceSfx.PlayOneShot(JumpSound); }
        public void PlayPlaceBlockSound()
        { AudioSourceSfx.PlayOneShot(PlaceBlockSound); }
        public void PlayDestroyBlockSound()
        { AudioSourceSfx.PlayOneShot(DestroyBlockSound); }
        public void PlayMineWoodSound()
        { AudioSourceSfx.PlayOneShot(MineWoodSound); }
        public void PlayPlaceItemSound()
        { AudioSourceSfx.PlayOneShot(PlaceItemSound); }
        public void PlayRecallItemSound()
        { AudioSourceSfx.PlayOneShot(RecallItemSound); }
        public void PlayGiveItemSound()
        { AudioSourceSfx.PlayOneShot(GiveItemSound); }
        public void PlayGiveNoItemSound()
        { AudioSourceSfx.PlayOneShot(GiveNoItemSound); }

        public void PlayGameStartedSound()
        { AudioSourceSfx.PlayOneShot(GameStartedSound); }
        public void PlayGameSavedSound()
        { AudioSourceSfx.PlayOneShot(GameSavedSound); }

        public void PlayUIClickButtonSound()
        { AudioSourceSfx.PlayOneShot(UIClickButtonSound); }
        public void PlayUIClosePanelSound()
        { AudioSourceSfx.PlayOneShot(UIClosePanelSound); }
        public void PlayUIMessageSentSound()
        { AudioSourceSfx.PlayOneShot(UIMessageSent); }
        public void PlayUIMessageNotSentSound()
        { AudioSourceSfx.PlayOneShot(UIMessageNotSent); }
        public void PlayUIRecalculateLightingSound()
        { AudioSourceSfx.PlayOneShot(UIRecalculateLightingSound); }
        public void PlayUICoinTransactionSound()
        { AudioSourceSfx.PlayOneShot(UICoinTransactionSound); }
        public void PlayUIItemIncreaseSound()
        { AudioSourceSfx.PlayOneShot(UIItemIncreaseSound); }
        public void PlayUIItemDecreaseSound()
        { AudioSourceSfx.PlayOneShot(UIItemDecreaseSound); }
        public void PlayUILowTapSound()
        { AudioSourceSfx.PlayOneShot(UILowTapSound); }

        public void PlayUIBookOpenSound()
        { AudioSourceSfx.PlayOneShot(UIBookOpenSound); }
        public void PlayUIBookCloseSound()
        { AudioSourceSfx.PlayOneShot(UIBookCloseSound); }
        public void PlayUIChangePageSound()
        { AudioSourceSfx.PlayOneShot(UIChangePageSound); }

        public void PlayUIChangeSelectedItemSound()
        { AudioSourceSfx.PlayOneShot(UIChangeSelectedItemSound); }
        public void PlayUIMapPaperWrittenSound()
        { AudioSourceSfx.PlayOneShot(UIMapPaperWrittenSound); }

        //Weather
        public void PlayUnderWaterSound()
        {
            //Play
            PlayWeatherSoundLooping(UnderWaterSound);

            //Mute weather sfx, so we can hear the under water sound
            if (AudioSourceWeatherSfx.isPlaying)
                AudioSourceWeatherSfx.Stop();

            //Flag
            IsUnderWater = true;
        }

        /// <summary>
        /// Acts only when the underwater clip is the one looping, so a call made while rain loops
        /// leaves the rain alone; the flag is cleared either way.
        /// </summary>
        public void StopUnderWaterSound()
        {
            //Stop under water
            if (AudioSourceWeatherLooping.clip == UnderWaterSound)
            {
                //Playing under water sound, stop it
                AudioSourceWeatherLooping.Stop();
                // The clip must be cleared before UpdateBiomeLoopingSounds, which returns early
                // while the looping clip is still UnderWaterSound.
                AudioSourceWeatherLooping.clip = null;

                //update the looping sounds of this biome
                UpdateBiomeLoopingSounds();
            }

            //Flag
            IsUnderWater = false;
        }

        public void PlayWeatherRainSound(bool looping = true)
        {
            // With looping false the rain clip plays once on the weather SFX source and the
            // looping source is left untouched.
            if (looping)
                PlayWeatherSoundLooping(WeatherRainSound);
            else
                AudioSourceWeatherSfx.PlayOneShot(WeatherRainSound);
        }

        public void StopWeatherSoundLooping()
        {
            // Only a playing loop is stopped; this check also ends the recursion, since the nested
            // UpdateBiomeLoopingSounds may call back here and find the source already stopped.
            if (AudioSourceWeatherLooping.isPlaying)
            {
                AudioSourceWeatherLooping.Stop();
                // Example: in a dry biome this stops the rain and clears the clip, then
                // UpdateBiomeLoopingSounds calls StopWeatherSoundLooping again, which sees
                // isPlaying false and returns. In a raining biome the nested call starts the rain
                // loop again instead.
                AudioSourceWeatherLooping.clip = null;

                //update the looping sounds of this biome
                UpdateBiomeLoopingSounds();
            }
        }

        public void PlayRandomBiomeSound()
        {
            // With no biome, or while under water, nothing plays, so chirps never mix with the
            // underwater loop.
            if (CurrentBiome == null || IsUnderWater)
                return;

            //Approprate biome
            if (CurrentBiome.BiomeType == BiomeTypes.GrassLand ||
                CurrentBiome.BiomeType == BiomeTypes.Hills ||
                CurrentBiome.BiomeType == BiomeTypes.HillsForest ||
                CurrentBiome.BiomeType == BiomeTypes.Islands ||
                CurrentBiome.BiomeType == BiomeTypes.Meadow ||
                CurrentBiome.BiomeType == BiomeTypes.Mountainous)
            {
                // Only these six biome types chirp; every other type falls through and plays
                // nothing.
                PlayRandomBiomeBirdChirpSound();
            }
        }

        public void PlayRandomBiomeVolcanicSound()
        { }

        public void PlayRandomBiomeBirdChirpSound()
        {
            //Play sound
            int i = UnityEngine.Random.Range(0, 5);
            // Random.Range with int arguments excludes its upper bound, so i is 0 to 4. This first
            // value is always replaced below, and i == 4 reaches the final else and picks chirp 5.
            AudioClip sound = BiomeBirdChirp1Sound;

            if (i == 0)
                sound = BiomeBirdChirp1Sound;
            else if (i == 1)
                sound = BiomeBirdChirp2Sound;
            else if (i == 2)
                sound = BiomeBirdChirp3Sound;
            else if (i == 3)
                sound = BiomeBirdChirp4Sound;
            else
                sound = BiomeBirdChirp5Sound;

            // Played on the weather SFX source, which PlayUnderWaterSound stops.
            AudioSourceWeatherSfx.PlayOneShot(sound);
        }
 
        #endregion

        #region "Public: Methods"

        //Looping sounds
        public void UpdateBiomeLoopingSounds()
        {
            //Exit if no biome, or under water (its loop plays until StopUnderWaterSound)
            if (CurrentBiome == null || AudioSourceWeatherLooping.clip == UnderWaterSound)
                return;

            //Check if it's raining
            if (CurrentBiome.IsRaining)
                PlayWeatherRainSound(true);
            else
                StopWeatherSoundLooping();
        }

        //Muting
        public void SetMuteSFX(bool mute)
        {
            //Mute / un-mute sfx for all 3D positional sounds

            //Exit if no state change
            if (mute == PlayerController.Current.PersistentPlayerProperties.AudioSFXOn)
                return;

            //Record bgm
            bool isMuteBGM = AudioSourceMusic.mute;

            //Mute all 3D audio
            AudioSource[] sources = GameObject.FindObjectsOfType<AudioSource>();
            // FindObjectsOfType returns only active loaded sources, so a source created or
            // activated later keeps its own mute state. The music source is muted here as well and
            // restored right after. Start passes !AudioSFXOn, which never equals AudioSFXOn, so
            // the early return above never stops that call.
            for (int i = 0; i < sources.Length; i++)
                sources[i].mute = mute;

            //Remember bgm
            AudioSourceMusic.mute = isMuteBGM;
        }

        /// <summary>
        /// Uses the same early-return test as SetMuteSFX, comparing mute with the saved AudioBGMOn
        /// flag; past it, only the music source changes.
        /// </summary>
        public void SetMuteBGM(bool mute)
        {
            //Exit if no state change
            if (mute == PlayerController.Current.PersistentPlayerProperties.AudioBGMOn)
                return;

            AudioSourceMusic.mute = mute;
        }
        #endregion

        #region "Private: Methods"

        /// <summary>
        /// Runs about once a second for the life of the component. If the music source has stopped,
        /// a random track from Music starts, so tracks follow one another with up to a second of
        /// silence. Each pass starts a fresh coroutine by name, so renaming the method breaks the
        /// loop, and an empty Music list ends the loop for good.
        /// </summary>
        private IEnumerator SelectBGMTrack()
        {
            //No tracks?
            if (Music.Count <= 0)
                yield break;

            //Currently playing?
            if (!AudioSourceMusic.isPlaying)
            {
                //Play
                int i = UnityEngine.Random.Range(0, Music.Count);
                // Range(0, Count) yields 0 to Count-1; for example, 3 tracks give index 0, 1 or 2,
                // and the same track can be picked twice in a row.
                AudioSourceMusic.clip = Music[i];
                AudioSourceMusic.Play();
            }

            //Check again in a little while
            yield return new WaitForSeconds(1);

            //Recurse
            StartCoroutine("SelectBGMTrack");
        }

        #endregion

        #region "Helpers"

        /// <summary>
        /// Passing the clip that is already set returns at once, so repeated rain updates do not
        /// restart the loop from its beginning.
        /// </summary>
        private void PlayWeatherSoundLooping(AudioClip clip)
        {
            //Exit if playing already
            if (AudioSourceWeatherLooping.clip == clip)
                return;

            //Stop integrity
            StopWeatherSoundLooping();

            //Play
            AudioSourceWeatherLooping.clip = clip;
            // Before this point, in a raining biome, the StopWeatherSoundLooping call can start
            // the rain loop again through UpdateBiomeLoopingSounds; setting the clip and calling
            // Play here replaces it with the requested clip.
            AudioSourceWeatherLooping.Play();
        }


        #endregion
    }
}
