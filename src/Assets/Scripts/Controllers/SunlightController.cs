/*
 * Turns each in-game hour into a day period, a sunlight level and a sun angle. OnHourEvent drives
 * everything: it sets Period first, which raises OnPeriodChange and swaps the skybox and light
 * colours. It then runs the light ramp twice, once for sundown (dimming) and once for sunrise
 * (brightening), and finally turns SunPivot. Each ramp step is clamped between
 * NightTimeSunlightLevel and DayTimeSunlightLevel, and then WorldController.Current is asked to
 * recalculate lighting. Current is only assigned in Awake, so other components can use it only
 * after this component has woken.
 */
using System;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Controllers
{
    public class SunlightController : MonoBehaviour
    {
        public delegate void OnPeriodChangeDelegate(Periods newPeriod);

        public enum Periods
        {
            DayTime,
            SunDown,
            NightTime,
            SunRise
        }

        /// <summary>
        /// Assigned in Awake; if several instances wake, the last one to do so is kept.
        /// </summary>
        public static SunlightController Current;
        /// <summary>
        /// Upper bound of the sunlight range; the ramp never sets a level above this value.
        /// </summary>
        public byte DayTimeSunlightLevel = 11;
        public Material matSkyBoxDayTime;
        public Material matSkyBoxNightTime;
        public Material matSkyBoxSunDown;
        public Material matSkyBoxSunRise;
        /// <summary>
        /// Lower bound of the sunlight range; the ramp never sets a level below this value.
        /// </summary>
        public byte NightTimeSunlightLevel = 3;
        public Light NPCLight;
        public Color NPCLightDayTime;
        public Color NPCLightNightTime;
        public Color NPCLightSunDown;
        public Color NPCLightSunRise;
        public Light DirectionalLight;


        /// <summary>
        /// The period windows include both end hours: with the defaults, sundown covers hours 19 to
        /// 22 and sunrise covers hours 5 to 8, which leaves day as 9 to 18 and night as 23 and 0 to
        /// 4.
        /// </summary>
        public int SundownBeginsHour = 19;
        public int SunriseBeginsHour = 5;
        public int SundownDurationInHours = 3;
        public int SunriseDurationInHours = 3;
        private byte _currentSunlightLevel;
        private Periods _period;

        public GameObject SunPivot;

        public byte CurrentSunlightLevel
        {
            get
            {
                return _currentSunlightLevel;
            }
            private set
            {
                this._currentSunlightLevel = value;
            }
        }

        public Periods Period
        {
            get
            {
                return _period;
            }
            // OnPeriodChange is raised on every assignment, even when the value is unchanged, so
            // subscribers hear from UpdatePeriod once per hour.
            private set
            {
                _period = value;
                if (OnPeriodChange != null)
                {
                    OnPeriodChange(Period);
                }
            }
        }

        /// <summary>
        /// Sets the daytime level and period directly, without running the ramp; subscribers to
        /// OnPeriodChange are called before the skybox and light colours are applied.
        /// </summary>
        public void Reset()
        {
            CurrentSunlightLevel = DayTimeSunlightLevel;
            Period = Periods.DayTime;
            UpdateSkyBoxForPeriod();
        }

        public event OnPeriodChangeDelegate OnPeriodChange;

        public void OnHourEvent(DateTime currentTime)
        {
            UpdatePeriod(currentTime);
            // At most one of these two calls changes the level for a given hour, as long as the
            // sundown and sunrise windows do not overlap.
            UpdateCurrentSunlightLevel(currentTime, SundownBeginsHour, SundownDurationInHours, false);
            UpdateCurrentSunlightLevel(currentTime, SunriseBeginsHour, SunriseDurationInHours, true);

            var rotation = SunPivot.transform.rotation.eulerAngles;
            // Turns the sun 15 degrees per hour so that it covers 360 degrees in 24 hours, offset
            // by 145; for example, hour 12 gives 145 + 180 = 325 degrees. Only the y angle
            // changes, and the x and z angles are kept.
            rotation.y = 145 + (15 * currentTime.Hour);
            SunPivot.transform.rotation = Quaternion.Euler(rotation);

        }

        private void Awake()
        {
            Current = this;
        }

        /// <summary>
        /// The sundown test runs first, so it wins if the two windows ever overlap. Night is any
        /// hour before sunrise starts or after sundown ends, and every hour left over is day.
        /// </summary>
        private void UpdatePeriod(DateTime currentTime)
        {
            if (currentTime.Hour >= SundownBeginsHour &&
                currentTime.Hour <= (SundownBeginsHour + SundownDurationInHours))
            {
                Period = Periods.SunDown;
            }
            else if (currentTime.Hour >= SunriseBeginsHour &&
                currentTime.Hour <= (SunriseBeginsHour + SunriseDurationInHours))
            {
                Period = Periods.SunRise;
            }
            else if ((currentTime.Hour < SunriseBeginsHour &&
                currentTime.Hour >= 0)
                || (currentTime.Hour > (SundownBeginsHour + SundownDurationInHours) && currentTime.Hour < 24))
            {
                Period = Periods.NightTime;
            }
            else
            {
                Period = Periods.DayTime;
            }

            UpdateSkyBoxForPeriod();
        }

        /// <summary>
        /// Chooses the skybox material and a single colour per period; the NPC light and the
        /// directional light always receive the same colour.
        /// </summary>
        private void UpdateSkyBoxForPeriod()
        {
            switch (Period)
            {
                case Periods.DayTime:
                    RenderSettings.skybox = matSkyBoxDayTime;
                    NPCLight.color = NPCLightDayTime;
                    DirectionalLight.color = NPCLightDayTime;
                    break;
                case Periods.SunDown:
                    RenderSettings.skybox = matSkyBoxSunDown;
                    NPCLight.color = NPCLightSunDown;
                    DirectionalLight.color = NPCLightSunDown;
                    break;
                case Periods.NightTime:
                    RenderSettings.skybox = matSkyBoxNightTime;
                    NPCLight.color = NPCLightNightTime;
                    DirectionalLight.color = NPCLightNightTime;
                    break;
                case Periods.SunRise:
                    RenderSettings.skybox = matSkyBoxSunRise;
                    NPCLight.color = NPCLightSunRise;
                    DirectionalLight.color = NPCLightSunRise;
                    break;
                // This branch can only be reached by a Periods value outside the four named
                // members.
                default:
                    Debug.LogErrorFormat("Unknown Period: {0}", Period);
                    break;
            }
        }

        /// <summary>
        /// Acts only when the hour is strictly after eventBeginsHour and no later than its end, so
        /// the starting hour itself leaves the level unchanged. With the defaults, sundown at hour
        /// 20 gives (20-19)/3 = 0.33, then (11-3)*0.33 = 2.67, then 11-2.67 = 8.33; hour 22 gives
        /// 3. Sunrise at hour 6 gives 2.67+3 = 5.67, and hour 8 gives 11.
        /// </summary>
        private void UpdateCurrentSunlightLevel(DateTime currentTime, Int32 eventBeginsHour, Int32 eventDurationInHours,
            Boolean addLight)
        {
            if (currentTime.Hour > eventBeginsHour &&
                currentTime.Hour <= (eventBeginsHour + eventDurationInHours))
            {
                // Because the hour is already greater than eventBeginsHour here, the difference is
                // always positive.
                float hourInPeriod = Math.Abs(currentTime.Hour - eventBeginsHour);
                hourInPeriod = hourInPeriod / (float) eventDurationInHours;
                var difference = (DayTimeSunlightLevel - NightTimeSunlightLevel) * hourInPeriod;

                if (addLight)
                {
                    difference += NightTimeSunlightLevel;
                }
                else
                {
                    difference = DayTimeSunlightLevel - difference;
                }

                UpdateCurrentSunlightLevel(difference, addLight);
            }
        }

        /// <summary>
        /// Clamps in three steps: first to the world's MinLightLevel, then it truncates to a whole
        /// number, then it clamps to the night–day range. Every call ends with a world lighting
        /// recalculation.
        /// </summary>
        private void UpdateCurrentSunlightLevel(Single lightLevel, Boolean addLight)
        {
            if (lightLevel < WorldController.Current.MinLightLevel)
            {
                lightLevel = WorldController.Current.MinLightLevel;
            }

            // The byte cast drops the fraction, so 8.33 becomes 8 and 5.67 becomes 5.
            Int32 tempSunlightLevel = (byte) lightLevel;

            if (tempSunlightLevel < NightTimeSunlightLevel)
            {
                tempSunlightLevel = NightTimeSunlightLevel;
            }
            else if (tempSunlightLevel > DayTimeSunlightLevel)
            {
                tempSunlightLevel = DayTimeSunlightLevel;
            }

            CurrentSunlightLevel = (byte)tempSunlightLevel;
            WorldController.Current.RecalculateLighting(false);
        }
    }
}
