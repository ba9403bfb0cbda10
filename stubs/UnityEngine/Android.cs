// Stand-in for the Unity engine's Android bridge (no Unity and no Java VM here): every call returns default, so a plug-in reads as absent.
using System;

namespace UnityEngine
{
    public static class AndroidJNI
    {
        public static int AttachCurrentThread() => 0;
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args) => default(T);

        public T CallStatic<T>(string methodName, params object[] args) => default(T);

        public T GetStatic<T>(string fieldName) => default(T);

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
