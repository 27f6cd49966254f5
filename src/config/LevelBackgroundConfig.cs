/*
 * Asset for one level background, bundling the sectors it applies to, two materials with a speed,
 * ambient light, fog settings and a list of scrolling backgrounds.
 */
using UnityEngine;
using System.Collections.Generic;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Level Background")]
    public class LevelBackgroundConfig : ScriptableObject
    {
        [Header("Sector Config")]
        public SectorList Sectors;

        [Header("Material")]
        public Material material1;
        public Material material2;
        public float Speed;

        [Header("Ambient Light")]
        public AmbientLightConfig AmbientLight;

        [Header("Fog")]
        public FogConfig Fog;

        public List<ScrollingBackground> ScrollingBackgrounds;

    }
}
