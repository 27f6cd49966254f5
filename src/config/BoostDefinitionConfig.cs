/*
 * Display data for one permanent BoostType: its image plus localized name and description.
 */
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Permanent Boost Definition")]
    public class BoostDefinitionConfig : ScriptableObject
    {
        public BoostType Type;
        public Sprite Image;

        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;
    }
}
