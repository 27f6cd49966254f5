// Stand-in for UnityEngine's Resources: assets are JSON files under <program folder>/Resources/ (headless engine stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// One asset a file: {"$class": type, fields...} for data assets, {"$prefab": name, "layer", "active", "components",
    /// "children"} for prefabs. Engine-object fields hold a Resources path or "./Child/Sub" inside the same prefab.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

        private static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// <summary>The asset at the path (no extension), or for a component type the prefab root's component; null if none.</summary>
        public static T Load<T>(string _path) where T : Object
        {
            return Pick(LoadPath(_path), typeof(T)) as T;
        }

        /// <summary>Every asset of type T in the folder and its subfolders ("" = all), in path order.</summary>
        public static T[] LoadAll<T>(string _path) where T : Object
        {
            string dir = Path.Combine(Folder, _path ?? "");
            if (!Directory.Exists(dir))
            {
                return new T[0];
            }
            List<T> result = new List<T>();
            foreach (string file in Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                string rel = Path.GetRelativePath(Folder, file).Replace('\\', '/');
                if (Pick(LoadPath(rel.Substring(0, rel.Length - 5)), typeof(T)) is T found)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        /// <summary>A prefab-asset GameObject from a prefab description that isn't a file (an asset bundle's content); kept under the key.</summary>
        internal static GameObject PrefabFromJson(string _key, JObject _json)
        {
            return loaded.TryGetValue(_key, out Object cached) ? cached as GameObject : LoadPrefab(_key, _json);
        }

        /// <summary>
        /// Unity's Resources has no Clear and frees assets through UnloadAsset and
        /// UnloadUnusedAssets, neither of which exists here, so cached assets stay until this is
        /// called.
        /// </summary>
        internal static void Clear()
        {
            loaded.Clear();
        }

        private static Object Pick(Object _asset, Type _type)
        {
            if (_asset is GameObject go && _type != typeof(GameObject) && _type != typeof(Object))
            {
                return go.GetComponent(_type);
            }
            return _type.IsInstanceOfType(_asset) ? _asset : null;
        }

        private static Object LoadPath(string _path)
        {
            string key = _path.Trim('/');
            if (loaded.TryGetValue(key, out Object cached))
            {
                return cached;
            }
            string file = Path.Combine(Folder, key + ".json");
            if (!File.Exists(file))
            {
                return null;
            }
            JObject json = JObject.Parse(File.ReadAllText(file));
            if (json["$prefab"] != null)
            {
                return LoadPrefab(key, json);
            }
            Type type = FindType((string)json["$class"]);
            if (type == null)
            {
                Debug.LogError("Resources: unknown $class in " + key);
                return null;
            }
            Object asset = (Object)Serial.Create(type);
            asset.name = Path.GetFileName(key);
            loaded[key] = asset;
            Serial.Populate(asset, json, (p, t) => Resolve(p, t, null));
            asset.filled = true;
            Serial.Fill(asset, null, 0);
            Serial.Callbacks(asset, false, 0);
            return asset;
        }

        private static GameObject LoadPrefab(string _key, JObject _json)
        {
            List<(Component, JObject)> parts = new List<(Component, JObject)>();
            GameObject root = Build(_json, null, parts);
            loaded[_key] = root;
            foreach ((Component c, JObject fields) in parts)
            {
                Serial.Populate(c, fields, (p, t) => Resolve(p, t, root));
            }
            Serial.FillPrefab(root);
            Serial.Callbacks(root, false);
            return root;
        }

        private static GameObject Build(JObject _json, Transform _parent, List<(Component, JObject)> _parts)
        {
            GameObject go = Engine.Prefab((string)_json["$prefab"] ?? "GameObject");
            if (_parent != null)
            {
                go.transform.SetParent(_parent, false);
            }
            JToken layer = _json["layer"];
            if (layer != null)
            {
                go.layer = layer.Type == JTokenType.String ? LayerMask.NameToLayer((string)layer) : (int)layer;
            }
            go.activeSelfFlag = _json["active"] == null || (bool)_json["active"];
            HashSet<Component> claimed = new HashSet<Component>();
            foreach (JObject part in _json["components"] ?? new JArray())
            {
                Type type = FindType((string)part["$class"]);
                if (type == null)
                {
                    Debug.LogError("Resources: unknown component $class " + part["$class"]);
                    continue;
                }
                Component c = go.components.FirstOrDefault(x => x.GetType() == type && !claimed.Contains(x)) ?? go.AddComponent(type);
                claimed.Add(c);
                _parts.Add((c, part));
            }
            foreach (JObject child in _json["children"] ?? new JArray())
            {
                Build(child, go.transform, _parts);
            }
            return go;
        }

        /// <summary>A field's reference: "./A/B" inside the prefab (root: "."), else a Resources path; a "#Component"
        /// suffix names the component to take where the field's type doesn't (e.g. a List of Object).</summary>
        private static Object Resolve(string _path, Type _type, GameObject _root)
        {
            if (string.IsNullOrEmpty(_path))
            {
                return null;
            }
            int hash = _path.IndexOf('#');
            if (hash >= 0)
            {
                string component = _path.Substring(hash + 1);
                GameObject owner = Resolve(_path.Substring(0, hash), typeof(GameObject), _root) as GameObject;
                return owner?.components.FirstOrDefault(c => !c.destroyed && (c.GetType().Name == component || c.GetType().FullName == component));
            }
            Object target;
            if (_root != null && (_path == "." || _path.StartsWith("./")))
            {
                Transform t = _root.transform;
                foreach (string part in _path.Split('/', StringSplitOptions.RemoveEmptyEntries).Skip(1))
                {
                    t = t?.children.FirstOrDefault(c => c.name == part);
                }
                target = t?.gameObject;
            }
            else
            {
                target = LoadPath(_path);
            }
            Object result = Pick(target, _type);
            if (result == null)
            {
                Debug.LogWarning("Resources: no " + _type.Name + " at " + _path);
            }
            return result;
        }

        internal static Type FindType(string _name)
        {
            if (string.IsNullOrEmpty(_name))
            {
                return null;
            }
            if (!types.TryGetValue(_name, out Type type))
            {
                type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(_name)).FirstOrDefault(t => t != null);
                if (type != null)
                {
                    types[_name] = type;
                }
            }
            return type;
        }
    }
}
