/*
 * Controls an NPC's animation and greeting sound. Activating the NPC starts a conversation: it
 * sets the Animator's Wave flag and plays one random greeting clip. Going idle ends the
 * conversation and starts a coroutine that repeats itself, each time waiting a random interval and
 * then playing one of two idle animations. Setup replaces the Animator with the one found on Mesh,
 * and it mutes the AudioSource according to the saved sound-effects setting.
 */
using System.Collections;
using System.Collections.Generic;
using JalleNor.PixCraft.Player;
using UnityEngine;

namespace JalleNor.PixCraft.NPCs.States
{
    public class StandardPersonController : NPC
    {
        public Animator Animator;

        private bool _inConversation;

        private bool _isWaving;

        public AudioSource AudioSource;

        public List<AudioClip> GreetingSounds;

        public float MinIdleWaitTime = 15;
        public float MaxIdleWaitTime = 30;

        public bool InConversation
        {
            get { return _inConversation; }
            private set { _inConversation = value; }
        }

        public bool IsWaving
        {
            get { return _isWaving; }
            set { _isWaving = value; }
        }

        public void StartConversation()
        {
            InConversation = true;
            IsWaving = true;
            UpdateIsWaving();

            // Random.Range with int arguments excludes its upper bound, so any index in the list
            // can be chosen; an empty GreetingSounds list throws when indexed.
            var randomClip = GreetingSounds[Random.Range(0, GreetingSounds.Count)];
            AudioSource.PlayOneShot(randomClip);
        }

        public void EndConversation()
        {
            InConversation = false;
            IsWaving = false;
            UpdateIsWaving();
        }

        public override void OnActivate()
        {
            base.OnActivate();
            StartConversation();
        }

        public override void Setup()
        {
            base.Setup();

            Animator = Mesh.GetComponent<Animator>();

            // The setting is read only here, so a later change does not reach this NPC until Setup
            // runs again.
            AudioSource.mute = !PlayerController.Current.PersistentPlayerProperties.AudioSFXOn;
        }

        public override void SetIsIdle(bool isIdle)
        {
            if (isIdle)
            {
                EndConversation();
                // The coroutine is started by its string name so that StopCoroutine with the same
                // name can halt it.
                StartCoroutine("UpdateIdleState");
            }
            else
            {
                StopCoroutine("UpdateIdleState");
            }
        }

        public void UpdateIsWaving()
        {
            Animator.SetBool("Wave", IsWaving);
        }

        protected override void OnNPCStart()
        {
            // Stopping before starting leaves a single idle loop running even if this is called
            // more than once.
            StopCoroutine("UpdateIdleState");
            StartCoroutine("UpdateIdleState");
        }

        #region Idle Work

        private IEnumerator UpdateIdleState()
        {
            // The float overload of Random.Range gives a wait between 15 and 30 seconds with the
            // default fields.
            var time = Random.Range(MinIdleWaitTime, MaxIdleWaitTime);
            yield return new WaitForSeconds(time);

            // The int overload returns 0 or 1, so the two branches cover every result.
            var animationIndex = Random.Range(0, 2);
            if (animationIndex == 0)
                Animator.Play("Idle_2", -1, 0);
            else if (animationIndex == 1)
                Animator.Play("Idle_3", -1, 0);

            // The coroutine restarts itself by name instead of looping, so one named StopCoroutine
            // call ends the chain.
            StartCoroutine("UpdateIdleState");
        }

        #endregion
    }
}
