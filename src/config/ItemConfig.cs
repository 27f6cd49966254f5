/*
 * Display data for one ItemType: a sprite plus localized name and description.
 */
using UnityEngine;
using aldetor.items;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Item")]
    public class ItemConfig : ScriptableObject
    {
        public ItemType Type;
        public Sprite Image;

        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;
    }
}
