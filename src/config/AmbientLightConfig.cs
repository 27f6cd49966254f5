/*
 * Serializable sky, equator and ground colors, with an intensity the inspector limits to 0–8.
 */
using System;
using UnityEngine;

namespace aldetor.config
{
    [Serializable]
    public class AmbientLightConfig
    {
        public Color Sky;
        public Color Equator;
        public Color Ground;
        [Range(0f, 8f)]
        public float Intensity;
    }
}
