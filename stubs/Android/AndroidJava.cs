// Stand-in for the engine's Java bridge (UnityEngine.AndroidJavaObject and AndroidJavaClass): a
// call or a field is answered by name by the Java classes that AndroidDevice plays; an unknown
// class, field or method throws. Disposing holds nothing to release: no Java reference is made.
namespace UnityEngine
{
    public class AndroidJavaObject : System.IDisposable
    {
        internal readonly AndroidDevice.JavaClass javaClass;

        internal AndroidJavaObject(AndroidDevice.JavaClass javaClass) { this.javaClass = javaClass; }

        public T Call<T>(string methodName, params object[] args) { return (T)AndroidDevice.Invoke(javaClass, methodName, args); }

        public T GetStatic<T>(string fieldName) { return (T)AndroidDevice.GetStatic(javaClass, fieldName); }

        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Invoke(javaClass, methodName, args); }

        public T CallStatic<T>(string methodName, params object[] args) { return (T)AndroidDevice.Invoke(javaClass, methodName, args); }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(AndroidDevice.FindClass(className)) { }
    }
}
