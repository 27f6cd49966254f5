/*
 * Keeps two cached copies of each enemy material, keyed by the source material's instance ID: one
 * copy switched to the ship shader and one to its alpha variant with _Alpha set to 1. Callers
 * first pass a material to GetEnemyMaterialId, which fills both caches, then use the returned ID
 * with the two getters. The dictionaries live on a lazily created single instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace aldetor
{
    public class ShaderManager
    {
        /// <summary>
        /// Both shaders are looked up by name once, when the class is first used, and are shared by
        /// every copy made later.
        /// </summary>
        static Shader enemyShipShader = Shader.Find("AldeTor/Enemy/Ship Shader");
        static Shader enemyShipShader_alpha = Shader.Find("AldeTor/Enemy/Ship Shader (Alpha)");

        /// <summary>
        /// Caching the property ID lets SetFloat skip a string lookup on each call.
        /// </summary>
        static readonly int alphaId = Shader.PropertyToID("_Alpha");

        static ShaderManager instance;

        Dictionary<int, Material> enemyDefaultMaterials = new Dictionary<int, Material>();
        Dictionary<int, Material> enemyFadeMaterials = new Dictionary<int, Material>();

        public static Shader EnemyShipShader
        {
            get
            {
                return enemyShipShader;
            }
        }

        public static Shader EnemyShipShader_Alpha
        {
            get
            {
                return enemyShipShader_alpha;
            }
        }

        public static int AlphaId
        {
            get
            {
                return alphaId;
            }
        }

        public static ShaderManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShaderManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Calling this again with the same material adds nothing and returns the same ID. Each
        /// cache is checked on its own, so an ID missing from only one dictionary gets just that
        /// copy, and Add never meets an existing key.
        /// </summary>
        public int GetEnemyMaterialId(Material _mat)
        {
            var _id = _mat.GetInstanceID();

            if (!enemyDefaultMaterials.ContainsKey(_id))
            {
                var _defaultMaterial = new Material(_mat);
                _defaultMaterial.shader = EnemyShipShader;

                enemyDefaultMaterials.Add(_id, _defaultMaterial);
            }

            if (!enemyFadeMaterials.ContainsKey(_id))
            {
                var _fadeMaterial = new Material(_mat);

                _fadeMaterial.shader = EnemyShipShader_Alpha;
                _fadeMaterial.SetFloat(AlphaId, 1.0f);

                enemyFadeMaterials.Add(_id, _fadeMaterial);
            }

            return _id;
        }

        /// <summary>
        /// Returns null for any ID not registered through GetEnemyMaterialId.
        /// </summary>
        public Material GetEnemyDefaultMaterial(int _id)
        {
            if (enemyDefaultMaterials.ContainsKey(_id))
            {
                return enemyDefaultMaterials[_id];
            }

            return null;
        }

        public Material GetEnemyFadingMaterial(int _id)
        {
            if (enemyFadeMaterials.ContainsKey(_id))
            {
                return enemyFadeMaterials[_id];
            }

            return null;
        }
    }
}
