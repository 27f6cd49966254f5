// Stand-in for UnityEngine's Java bridge classes: no Java runtime exists here, so every use fails as off Android.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public T Call<T>(string _methodName, params object[] _args)
        {
            throw new NotSupportedException("No Java runtime: " + _methodName);
        }

        public T Get<T>(string _fieldName)
        {
            throw new NotSupportedException("No Java runtime: " + _fieldName);
        }

        public T GetStatic<T>(string _fieldName)
        {
            throw new NotSupportedException("No Java runtime: " + _fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string _className)
        {
            throw new NotSupportedException("No Java runtime: " + _className);
        }
    }
}
