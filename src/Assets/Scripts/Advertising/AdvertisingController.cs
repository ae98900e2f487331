/*
 * Runs a repeating timer that, after each wait, shows a Unity Ads ad only if the SDK is
 * initialized, supported, ready and not already showing, then schedules itself again. Start
 * initializes Unity Ads with AppId and TestMode before the first wait begins.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Advertising
{
    public class AdvertisingController : MonoBehaviour
    {
        public static AdvertisingController Current = null;

        public bool TestMode = false;
        public string AppId = "YOUR_UNITY_ADS_GAME_ID";
        public int SecondsBetweenAds = 1200;

        public AdvertisingController()
        {

        }

        /// <summary>
        /// Waits SecondsBetweenAds (1200 means twenty minutes), skips the ad when any check fails,
        /// and restarts itself by name either way so the cycle keeps going.
        /// </summary>
        public IEnumerator ShowAd()
        {
            yield return new WaitForSeconds(SecondsBetweenAds);

            if(UnityEngine.Advertisements.Advertisement.isInitialized && 
               UnityEngine.Advertisements.Advertisement.isShowing == false &&
               UnityEngine.Advertisements.Advertisement.isSupported &&
               UnityEngine.Advertisements.Advertisement.IsReady())
            {
                UnityEngine.Advertisements.Advertisement.Show();
            }

            StartCoroutine("ShowAd");
        }

        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            UnityEngine.Advertisements.Advertisement.Initialize(AppId, TestMode);

            StartCoroutine("ShowAd");
        }
    }
}
