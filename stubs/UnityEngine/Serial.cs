// Stand-in helper (not an engine type): the serializer's field rules, used by Instantiate, placeholders, Resources and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static class Serial
    {
        /// <summary>
        /// Nesting stops past depth 7 here, which is shallower than the 10-level limit at which
        /// Unity's serializer stops.
        /// </summary>
        private const int MaxDepth = 7;
        private const int MaxPlaceholderDepth = 3;
        private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Public or [SerializeField] instance fields, not [NonSerialized] nor readonly, of a type the serializer stores.</summary>
        internal static FieldInfo[] Fields(Type _type)
        {
            if (fieldCache.TryGetValue(_type, out FieldInfo[] cached))
            {
                return cached;
            }
            List<FieldInfo> result = new List<FieldInfo>();
            for (Type t = _type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly
                        && !f.IsDefined(typeof(NonSerializedAttribute), false) && IsStored(f.FieldType, false))
                    {
                        result.Add(f);
                    }
                }
            }
            cached = result.ToArray();
            fieldCache[_type] = cached;
            return cached;
        }

        private static bool IsStored(Type _t, bool _inCollection)
        {
            if (_t.IsPrimitive || _t.IsEnum || _t == typeof(string) || typeof(Object).IsAssignableFrom(_t))
            {
                return true;
            }
            if (_t.IsArray)
            {
                return !_inCollection && _t.GetArrayRank() == 1 && IsStored(_t.GetElementType(), true);
            }
            if (IsList(_t))
            {
                return !_inCollection && IsStored(_t.GetGenericArguments()[0], true);
            }
            if (_t.IsValueType)
            {
                return _t.Namespace == "UnityEngine" || IsSerializable(_t);
            }
            return IsSerializableClass(_t);
        }

        private static bool IsList(Type _t)
        {
            return _t.IsGenericType && _t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsSerializable(Type _t)
        {
            return _t.IsDefined(typeof(SerializableAttribute), false) && !_t.IsGenericType
                && !(_t.Namespace ?? "").StartsWith("System") && !typeof(Delegate).IsAssignableFrom(_t);
        }

        internal static bool IsSerializableClass(Type _t)
        {
            return _t.IsClass && !_t.IsAbstract && !typeof(Object).IsAssignableFrom(_t) && IsSerializable(_t);
        }

        /// <summary>A new instance by its parameterless constructor (any access), or an uninitialized one when it has none.</summary>
        internal static object Create(Type _t)
        {
            ConstructorInfo ctor = _t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null || _t.IsValueType ? Activator.CreateInstance(_t, true) : RuntimeHelpers.GetUninitializedObject(_t);
        }

        // ---- copies ----

        internal static void CopyFields(object _src, object _dst, Dictionary<Object, Object> _map)
        {
            foreach (FieldInfo f in Fields(_src.GetType()))
            {
                f.SetValue(_dst, CopyValue(f.GetValue(_src), _map));
            }
        }

        private static object CopyValue(object _v, Dictionary<Object, Object> _map)
        {
            if (_v == null || _v is string || (_v.GetType().IsValueType && (_v.GetType().IsEnum || !IsSerializable(_v.GetType()))))
            {
                return _v;
            }
            if (_v is Object o)
            {
                return _map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (_v is Array a)
            {
                Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    copy.SetValue(CopyValue(a.GetValue(i), _map), i);
                }
                return copy;
            }
            if (_v is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(_v.GetType());
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, _map));
                }
                return copy;
            }
            object inst = Create(_v.GetType());
            CopyFields(_v, inst, _map);
            return inst;
        }

        /// <summary>Calls OnBeforeSerialize (or OnAfterDeserialize) on every receiver in the objects' components, nested values first.</summary>
        internal static void Callbacks(GameObject _root, bool _before)
        {
            foreach (Component c in _root.GetComponentsInChildren<Component>(true))
            {
                Callbacks(c, _before, 0);
            }
        }

        internal static void Callbacks(object _target, bool _before, int _depth)
        {
            if (_target == null || _depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in Fields(_target.GetType()))
            {
                object v = f.GetValue(_target);
                if (v is IList list && !(v is Object))
                {
                    foreach (object item in list)
                    {
                        if (item != null && IsSerializableClass(item.GetType()))
                        {
                            Callbacks(item, _before, _depth + 1);
                        }
                    }
                }
                else if (v != null && IsSerializableClass(v.GetType()))
                {
                    Callbacks(v, _before, _depth + 1);
                }
            }
            if (_target is ISerializationCallbackReceiver r)
            {
                try
                {
                    if (_before)
                    {
                        r.OnBeforeSerialize();
                    }
                    else
                    {
                        r.OnAfterDeserialize();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        // ---- placeholders ----

        internal static void FillComponent(Component _c)
        {
            if (!_c.filled)
            {
                _c.filled = true;
                Fill(_c, _c.gameObject, 0);
            }
        }

        /// <summary>Fills the placeholders of a prefab asset once.</summary>
        internal static void FillPrefab(GameObject _root)
        {
            if (_root.filled)
            {
                return;
            }
            _root.filled = true;
            foreach (Component c in _root.GetComponentsInChildren<Component>(true))
            {
                FillComponent(c);
            }
        }

        /// <summary>
        /// Null serialized fields get what the serializer would give or a blank placeholder: "" for strings, empty lists and
        /// arrays, new [Serializable] values, and blank engine objects (a child GameObject under the anchor for GameObject
        /// and Component types; none for abstract types and config assets, which stay null as an unset reference does).
        /// </summary>
        internal static void Fill(object _target, GameObject _anchor, int _depth)
        {
            if (_depth > MaxDepth)
            {
                return;
            }
            foreach (FieldInfo f in Fields(_target.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(_target);
                if (typeof(Object).IsAssignableFrom(ft))
                {
                    if (v == null && _depth < MaxPlaceholderDepth)
                    {
                        f.SetValue(_target, Blank(ft, f.Name, _anchor, _depth));
                    }
                }
                else if (ft == typeof(string))
                {
                    if (v == null)
                    {
                        f.SetValue(_target, "");
                    }
                }
                else if (ft.IsArray || IsList(ft))
                {
                    if (v == null)
                    {
                        v = ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0) : Activator.CreateInstance(ft);
                        f.SetValue(_target, v);
                    }
                    foreach (object item in (IList)v)
                    {
                        if (item != null && IsSerializableClass(item.GetType()))
                        {
                            Fill(item, _anchor, _depth + 1);
                        }
                    }
                }
                else if (IsSerializableClass(ft))
                {
                    if (v == null)
                    {
                        v = Create(ft);
                        f.SetValue(_target, v);
                    }
                    Fill(v, _anchor, _depth + 1);
                }
            }
        }

        private static Object Blank(Type _type, string _name, GameObject _anchor, int _depth)
        {
            if (_type.IsAbstract || _type.IsInterface || _type == typeof(Object) || _type == typeof(Component)
                || _type == typeof(Behaviour) || _type == typeof(MonoBehaviour) || typeof(ScriptableObject).IsAssignableFrom(_type))
            {
                return null;
            }
            if (_type == typeof(GameObject) || typeof(Component).IsAssignableFrom(_type))
            {
                GameObject go;
                Engine.assetDepth += _anchor == null || _anchor.isAsset ? 1 : 0;
                try
                {
                    go = new GameObject(_name);
                }
                finally
                {
                    Engine.assetDepth -= _anchor == null || _anchor.isAsset ? 1 : 0;
                }
                if (_anchor != null)
                {
                    go.transform.SetParent(_anchor.transform, false);
                }
                Object result = go;
                if (_type != typeof(GameObject))
                {
                    result = go.AddComponent(_type);
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (!c.filled)
                    {
                        c.filled = true;
                        Fill(c, go, _depth + 1);
                    }
                }
                return result;
            }
            Object blank = (Object)Create(_type);
            blank.name = _name;
            if (blank is UnityEngine.Audio.AudioMixer mixer)
            {
                // A blank mixer gets three fixed group names, while a real AudioMixer's groups
                // come from its asset.
                mixer.groups.AddRange(new[] { "Master", "Music", "SFX" });
            }
            return blank;
        }

        // ---- JSON ----

        /// <summary>Sets the serialized fields named in the JSON object; refs resolves engine-object fields (null: left null).</summary>
        internal static void Populate(object _target, JObject _json, Func<string, Type, Object> _refs)
        {
            foreach (FieldInfo f in Fields(_target.GetType()))
            {
                if (_json.TryGetValue(f.Name, out JToken token))
                {
                    f.SetValue(_target, Read(token, f.FieldType, _refs));
                }
            }
        }

        private static object Read(JToken _token, Type _t, Func<string, Type, Object> _refs)
        {
            if (_token.Type == JTokenType.Null)
            {
                return _t.IsValueType ? Activator.CreateInstance(_t) : null;
            }
            if (typeof(Object).IsAssignableFrom(_t))
            {
                return _refs != null && _token.Type == JTokenType.String ? _refs((string)_token, _t) : null;
            }
            if (_t.IsArray || IsList(_t))
            {
                Type elem = _t.IsArray ? _t.GetElementType() : _t.GetGenericArguments()[0];
                JArray items = _token as JArray ?? new JArray();
                IList list = _t.IsArray ? Array.CreateInstance(elem, items.Count) : (IList)Activator.CreateInstance(_t);
                for (int i = 0; i < items.Count; i++)
                {
                    object v = Read(items[i], elem, _refs);
                    if (_t.IsArray)
                    {
                        list[i] = v;
                    }
                    else
                    {
                        list.Add(v);
                    }
                }
                return list;
            }
            if (_t.IsEnum)
            {
                return _token.Type == JTokenType.String ? Enum.Parse(_t, (string)_token) : Enum.ToObject(_t, _token.ToObject<long>());
            }
            if (_token is JObject obj && !_t.IsPrimitive && _t != typeof(string))
            {
                object inst = Create(_t);
                Populate(inst, obj, _refs);
                return inst;
            }
            return _token.ToObject(_t);
        }

        /// <summary>The serialized fields as JSON, the way the engine writes them (engine objects as their instance id).</summary>
        internal static JToken Write(object _v, Type _t, int _depth)
        {
            if (typeof(Object).IsAssignableFrom(_t))
            {
                return new JObject { ["instanceID"] = _v is Object o && o ? o.GetInstanceID() : 0 };
            }
            if (_t == typeof(string))
            {
                return new JValue((string)_v ?? "");
            }
            if (_t.IsEnum)
            {
                return new JValue(Convert.ToInt64(_v));
            }
            if (_t.IsPrimitive)
            {
                return new JValue(_v);
            }
            if (_t.IsArray || IsList(_t))
            {
                Type elem = _t.IsArray ? _t.GetElementType() : _t.GetGenericArguments()[0];
                JArray arr = new JArray();
                foreach (object item in (IEnumerable)_v ?? new object[0])
                {
                    arr.Add(Write(item, elem, _depth + 1));
                }
                return arr;
            }
            JObject json = new JObject();
            if (_depth > MaxDepth)
            {
                return json;
            }
            _v = _v ?? Create(_t);
            foreach (FieldInfo f in Fields(_t))
            {
                json[f.Name] = Write(f.GetValue(_v), f.FieldType, _depth + 1);
            }
            return json;
        }
    }
}
