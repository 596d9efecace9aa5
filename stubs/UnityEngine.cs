// Stand-in for UnityEngine, the game's engine: objects and components, and the engine's calls of
// a component's Awake and OnDestroy.
using System.Reflection;

namespace UnityEngine
{
    public enum KeyCode
    {
        T = 116,
        LeftAlt = 308
    }

    public class Object
    {
        public string name { get; set; }

        public static void Destroy(Object obj)
        {
            Call(obj, "OnDestroy");
        }

        internal static void Call(Object obj, string message)
        {
            obj.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(obj, null);
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T { name = name };
            Call(component, "Awake");
            return component;
        }
    }
}
