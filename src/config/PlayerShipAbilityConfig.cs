/*
 * Asset for one ability. AbilityManager keys state and slots by Id, blocks Shield-category
 * abilities while another Shield is Active, starts Cooldown when the ability finishes and pools
 * the Ability prefab.
 */
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Player Ship Ability")]
    public class PlayerShipAbilityConfig : ScriptableObject, HasUUID
    {
        [UUID]
        public string Id;

        public AbilityCategory Category;
        public ShipAbilityType Type;
        public Sprite Image;
        public Sprite DeactivatedImage;
        public int UnlockSector;
        public float Cooldown;
        public Prefetchable Ability;
        public LocalizableTextProperty Name;
        public LocalizableTextProperty Description;

        public string GetUUID(){
            return Id;
        }
    }
}
