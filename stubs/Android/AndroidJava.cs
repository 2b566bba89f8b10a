// Stand-in for the engine's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass,
// AndroidJavaException): a call is matched by name, argument types and return type against the
// Java classes that AndroidDevice plays; an unknown class, field or method throws, as the real
// bridge does.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        internal readonly AndroidDevice.JavaClass javaClass;

        internal AndroidJavaObject(AndroidDevice.JavaClass javaClass) { this.javaClass = javaClass; }

        public T Call<T>(string methodName, params object[] args) { return (T)AndroidDevice.Invoke(javaClass, false, methodName, typeof(T), args); }

        public T GetStatic<T>(string fieldName) { return (T)AndroidDevice.GetStatic(javaClass, fieldName, typeof(T)); }

        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Invoke(javaClass, true, methodName, typeof(void), args); }

        public T CallStatic<T>(string methodName, params object[] args) { return (T)AndroidDevice.Invoke(javaClass, true, methodName, typeof(T), args); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(AndroidDevice.FindClass(className)) { }
    }

    public sealed class AndroidJavaException : Exception
    {
        internal AndroidJavaException(string message) : base(message) { }
    }
}
