// Stand-in for UnityEngine's serialization and inspector attributes and ISerializationCallbackReceiver (headless engine stand-in).
using System;

namespace UnityEngine
{
    /// <summary>Marks a non-public field as serialized (copied by Instantiate, read and written as JSON).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    /// <summary>AddComponent adds the named components first when the object lacks them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0;
        internal Type m_Type1;

        public RequireComponent(Type _requiredComponent)
        {
            m_Type0 = _requiredComponent;
        }

        public RequireComponent(Type _requiredComponent, Type _requiredComponent2)
        {
            m_Type0 = _requiredComponent;
            m_Type1 = _requiredComponent2;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }

    /// <summary>Base of inspector drawing attributes on fields.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string _header)
        {
        }
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string _tooltip)
        {
        }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float _min, float _max)
        {
        }
    }

    /// <summary>Lets a serialized class rebuild what the serializer cannot store, around each save and load.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
