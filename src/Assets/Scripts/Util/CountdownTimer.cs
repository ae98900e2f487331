/*
 * Adds up frame time towards a target. The caller calls Update once per frame, checks IsComplete,
 * and calls Reset to start counting again.
 */
using UnityEngine;

namespace JalleNor.PixCraft.Util
{
    /// <summary>
    /// Counts game time up to TotalTime, one Update per frame
    /// </summary>
    public class CountdownTimer
    {
        private float _totalTime;
        private float _elapsedTime;

        public float TotalTime
        {
            get { return _totalTime; }
            set { _totalTime = value; }
        }

        public bool IsComplete
        {
            // A TotalTime of zero or less is complete at once, even before any Update.
            get { return _elapsedTime >= _totalTime; }
        }

        public void Reset()
        {
            _elapsedTime = 0f;
        }

        public void Update()
        {
            _elapsedTime += Time.deltaTime;
        }
    }
}
