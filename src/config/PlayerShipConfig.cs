/*
 * Asset linking a ship Id to the prefetchable prefab for that ship.
 */
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Player Ship")]
    public class PlayerShipConfig : ScriptableObject
    {
        [UUID]
        public string Id;

        public Prefetchable Prefab;
    }
}
