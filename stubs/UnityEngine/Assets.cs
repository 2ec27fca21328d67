// Stand-in for the Unity engine (UnityEngine): the assets the scripts touch (Sprite, Shader, Material), the Animator
// (there are no clips: SetTrigger and Play do nothing) and the Android bridge that GameManager.ShowToast uses.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Color color = Color.white;
        public Shader shader;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            shader = source.shader;
            floats = new Dictionary<string, float>(source.floats);
        }

        public void SetFloat(string propertyName, float value)
        {
            floats[propertyName] = value;
        }

    }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }

        public void Play(int stateNameHash)
        {
        }
    }

    public delegate void AndroidJavaRunnable();

    // The Java objects are plain records of what was asked; a toast prints its text when shown, and
    // what is run on the UI thread runs at once.
    public class AndroidJavaObject
    {
        private readonly string className;
        private readonly object[] args;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            this.args = args;
        }

        public T GetStatic<T>(string fieldName)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(fieldName) : default(T);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Call<T>(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(methodName, args) : default(T);
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "runOnUiThread" && args[0] is AndroidJavaRunnable run)
            {
                run();
            }
            if (className == "makeText" && methodName == "show" && this.args.Length > 1 && this.args[1] is AndroidJavaObject text)
            {
                Console.WriteLine("[toast] " + text.args[0]);
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
