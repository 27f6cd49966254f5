/*
 * Builds and swaps the sector's background: a reusable scrolling plane, one randomly chosen
 * scrolling background prefab, and the ambient light and fog from a LevelBackgroundConfig. Start
 * picks a config for the current sector, avoiding the previous one when there is a choice. Every
 * frame Update multiplies the hyperspeed and base speed easings into one factor and pushes it to
 * both background objects.
 */
using System.Collections.Generic;
using UnityEngine;
using aldetor.util;
using aldetor.config;

namespace aldetor
{
    /// <summary>
    /// Handles background planes and scrolling background objects with their speed settings.
    /// </summary>
    public class LevelBackgroundManager : MonoBehaviour
    {
        private static LevelBackgroundManager instance;
        /// <summary>
        /// Stays null until an instance in the scene runs Awake; duplicates destroy themselves
        /// there.
        /// </summary>
        public static LevelBackgroundManager Instance { get { return instance; } }

        [Header("Prefabs")]
        public ScrollingBackgroundPlane ScrollingBackgroundPlane;

        private ScrollingBackgroundPlane scrollingBackgroundPlaneObj;
        private ScrollingBackground scrollingBackgroundObj;

        void Awake()
        {
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
        }

        void Start()
        {
            UpdateSectorBackground();
        }

        public void UpdateSectorBackground()
        {
            int sector = GameProgressManager.Instance.CurrentSector;
            switchLevelBackground(sector);
        }

        private void switchLevelBackground(int _sector)
        {
            List<LevelBackgroundConfig> configs = LevelBackgroundConfigManager.Instance.GetBySector(_sector);
            // Removing the current config only when there are two or more guarantees a different
            // pick without ever emptying the list.
            if(configs.Count > 1)
            {
                // remove current config from result to not use it twice in a row
                for (int i = 0; i < configs.Count; i++)
	            {
		            if (configs[i] == currentConfig)
	                {
                        configs.RemoveAt(i);
                        break;
	                }
	            }
            }

            // Int Range excludes the upper bound, so the index stays valid; a sector with no
            // configs leaves Count at zero and the indexing throws.
            int randomIndex = UnityEngine.Random.Range(0, configs.Count);
            LevelBackgroundConfig config = configs[randomIndex];

            SwitchLevelBackground(config);
        }

        private LevelBackgroundConfig currentConfig;

        /// <summary>
        /// Changes background setup according to the configuration object.
        /// </summary>
        /// <param name="_config">Background configuration.</param>
        public void SwitchLevelBackground(LevelBackgroundConfig _config)
        {
            // The plane is instantiated from the prefab once and then reused; only its materials
            // and base speed change.
            if (!scrollingBackgroundPlaneObj)
            {
                GameObject planeObj = GameObject.Instantiate(ScrollingBackgroundPlane.gameObject, 
                    ScrollingBackgroundPlane.transform.position, 
                    ScrollingBackgroundPlane.transform.rotation);
                scrollingBackgroundPlaneObj = planeObj.GetComponent<ScrollingBackgroundPlane>();
            }
            scrollingBackgroundPlaneObj.SetMaterials(_config.material1, _config.material2);
            scrollingBackgroundPlaneObj.SetBaseSpeed(_config.Speed);

            if (scrollingBackgroundObj)
            {
                // The scrolling background, unlike the plane, is destroyed and rebuilt from a
                // random entry of the config's list.
                Destroy(scrollingBackgroundObj.gameObject);
            }
            // Recorded so the next sector switch can avoid repeating this config.
            currentConfig = _config;
            GameObject original = _config.ScrollingBackgrounds[UnityEngine.Random.Range(0, _config.ScrollingBackgrounds.Count)].gameObject;
            GameObject newPrefab = (GameObject)GameObject.Instantiate(original, original.transform.position, original.transform.rotation);
            scrollingBackgroundObj = newPrefab.GetComponent<ScrollingBackground>();

            RenderSettings.ambientSkyColor = _config.AmbientLight.Sky;
            RenderSettings.ambientEquatorColor = _config.AmbientLight.Equator;
            RenderSettings.ambientGroundColor = _config.AmbientLight.Ground;
            RenderSettings.ambientIntensity = _config.AmbientLight.Intensity;

            RenderSettings.fog = _config.Fog.Enabled;
            // Fog details are applied only when fog is enabled; Linear mode uses start and end
            // distances, the other modes use density.
            if (_config.Fog.Enabled)
            {
                RenderSettings.fogMode = _config.Fog.Mode;
                RenderSettings.fogColor = _config.Fog.Color;
                if (_config.Fog.Mode == FogMode.Linear)
                {
                    RenderSettings.fogStartDistance = _config.Fog.Start;
                    RenderSettings.fogEndDistance = _config.Fog.End;
                }
                else
                {
                    RenderSettings.fogDensity = _config.Fog.Density;
                }
            }
        }

        void Update()
        {
            // The factors multiply; hyperspeed at 10 and a base factor of 0.5 give 5, and with
            // neither easing set the factor is 1.
            float modifier = 1.0f;
            if (hyperSpeedEasing != null)
            {
                hyperSpeedEasing.Increase(TimeManager.DeltaTime);
                modifier *= hyperSpeedEasing.Current;
            }
            if (baseSpeedEasing != null)
            {
                baseSpeedEasing.Increase(TimeManager.DeltaTime);
                modifier *= baseSpeedEasing.Current;
            }
            if (scrollingBackgroundPlaneObj != null)
            {
                scrollingBackgroundPlaneObj.SpeedFactor = modifier;
            }
            if (scrollingBackgroundObj != null)
            {
                scrollingBackgroundObj.SetSpeed(modifier);
            }
        }

        #region Hyperspeed

        public void KillTransition()
        {
            // Dropping the hyperspeed easing returns its share of the factor to 1 on the next
            // Update.
            if (hyperSpeedEasing != null)
            {
                hyperSpeedEasing = null;
            }
        }

        public void HyperspeedInAnim()
        {
            // In and out mirror each other: 1 to 10 with ExpoIn here, 10 to 1 with ExpoOut below.
            hyperSpeedEasing = new ValueEasing(1f, 10f, 2f, SplineEasing.ExpoIn);
        }

        public void HyperspeedOutAnim()
        {
            hyperSpeedEasing = new ValueEasing(10f, 1f, 2f, SplineEasing.ExpoOut);
        }

        private ValueEasing hyperSpeedEasing;

        private ValueEasing baseSpeedEasing;

        /// <summary>
        /// Sets the speed factor, but does it smoothly over 0.5 seconds.
        /// </summary>
        /// <param name="_factor"></param>
        public void SetSpeedFactor(float _factor)
        {
            // Starting from the current eased value avoids a jump when the factor changes
            // mid-transition; with no easing yet, the start is 1.
            float currentResult = 1;
            if (baseSpeedEasing != null)
            {
                currentResult = baseSpeedEasing.Current;
            }
            baseSpeedEasing = new ValueEasing(currentResult, _factor, 0.5f, SplineEasing.Linear);
        }

        #endregion
    }
}
