/*
 * Builds a ship preview from pooled part objects, one per part type, parented under Container and
 * painted with a shared color style. AssignPart swaps in the part for its type and paints it with
 * the current style if one is set, or with the part's default material otherwise. AssignColor
 * repaints every held part and records the style for parts assigned later. assignedParts is the
 * only record of live parts, so each release through the pool goes together with removing that
 * part's entry.
 */
using System;
using System.Collections.Generic;
using aldetor.config;
using UnityEngine;

namespace aldetor
{
    public class HangarShip : MonoBehaviour
    {
        /// <summary>
        /// Pairs a part config with the pooled instance made from it, so the part can later be
        /// released or repainted.
        /// </summary>
        public class AssignedPartData
        {
            public ShipPartConfig Config;
            public GameObject GameObject;
        }

        public Transform Container;

        ShipColorStyleConfig assignedColor;
        /// <summary>
        /// Holds at most one entry per part type. AssignPart releases and removes an existing entry
        /// before adding the new one, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        Dictionary<ShipPartType, AssignedPartData> assignedParts = new Dictionary<ShipPartType, AssignedPartData>();

        public ShipColorStyleConfig AssignedColor
        {
            get { return assignedColor; }
        }

        public void AssignPart(ShipPartConfig _config)
        {
            ShipPartType type = _config.Type;
            // Replacing a part returns the old instance to the pool first. If the new config has
            // no prefab, that type is simply left empty.
            if (assignedParts.ContainsKey(type))
            {
                GameObject obj = assignedParts[type].GameObject;
                PooledObjectManager.Instance.ReleaseObject(obj);
                assignedParts.Remove(type);
            }

            Prefetchable partPrefab = _config.Prefab;
            if (partPrefab)
            {
                GameObject partInstance = PooledObjectManager.Instance.GetObject(partPrefab);
                partInstance.transform.SetParent(null, false);
                partInstance.transform.SetParent(Container, false);
                // Zeroing the local pose after reparenting with worldPositionStays false puts the
                // part at the container's origin.
                partInstance.transform.localPosition = Vector3.zero;
                partInstance.transform.localRotation = Quaternion.identity;

                // The style's material is tried first. A null from the mapping, or no style
                // assigned yet, falls back to the config's default material.
                Material color = null;
                if (assignedColor != null)
                {
                    color = _config.ColorMapping.GetMaterial(assignedColor.Style);
                }
                if (color == null)
                {
                    color = _config.DefaultMaterial;
                }

                MeshRenderer mr = partInstance.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    // Because sharedMaterial is used, the keyword and the material are shared by
                    // every renderer that uses this material, not set per instance.
                    color.EnableKeyword("AMBIENT_ON");
                    mr.sharedMaterial = color;
                }
                

                AssignedPartData data = new AssignedPartData();
                data.GameObject = partInstance;
                data.Config = _config;
                assignedParts.Add(type, data);
            }
        }

        public ShipPartConfig GetAssignedPart (ShipPartType _type)
        {
            if (assignedParts.ContainsKey (_type)) {
                return assignedParts [_type].Config;
            }
            return null;
        }

        public void AssignColor(ShipColorStyleConfig _color)
        {
            // Repaints the existing parts in place without re-creating them, using the same
            // fallback to the default material as AssignPart.
            foreach(AssignedPartData data in assignedParts.Values)
            {
                Material color = data.Config.ColorMapping.GetMaterial(_color.Style);
                if (color == null) {
                    color = data.Config.DefaultMaterial;
                }
                MeshRenderer mr = data.GameObject.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    color.EnableKeyword("AMBIENT_ON");
                    mr.sharedMaterial = color;
                }
            }
            // Stored after repainting so that later AssignPart calls pick up the same style.
            assignedColor = _color;

        }

        // left right rotation y
        public void Rotate(float x, float y)
        {
            // Yaw is 240 degrees plus x, so x = 30 gives 270; pitch and roll are set to zero.
            transform.rotation = Quaternion.Euler(0.0f, 240.0f + x, 0.0f);
        }
    }
}
