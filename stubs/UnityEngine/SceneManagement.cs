// Stand-in for UnityEngine.SceneManagement and UnityEngine.Events: one active scene at a time, a
// scene load that makes a new scene active and raises activeSceneChanged, and the UnityAction
// delegate. Every live root GameObject counts as part of the active scene.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
    public readonly struct SceneHandle
    {
        private readonly int _value;

        private SceneHandle(int value)
        {
            _value = value;
        }

        public static explicit operator SceneHandle(int value) => new SceneHandle(value);
        public static explicit operator int(SceneHandle handle) => handle._value;
        public static bool operator ==(SceneHandle a, SceneHandle b) => a._value == b._value;
        public static bool operator !=(SceneHandle a, SceneHandle b) => a._value != b._value;
    }

    public readonly struct Scene
    {
        internal Scene(int handle, string name)
        {
            this.handle = (SceneHandle)handle;
            this.name = name;
        }

        public SceneHandle handle { get; }
        public string name { get; }

        public GameObject[] GetRootGameObjects()
        {
            return Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null && !g.IsAsset).ToArray();
        }
    }

    public static class SceneManager
    {
        private static int _lastHandle;
        private static Scene _active = new Scene(++_lastHandle, "Main");

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => _active;

        /// <summary>
        /// Loads at once: the new scene becomes the active one and activeSceneChanged is raised.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Scene previous = _active;
            _active = new Scene(++_lastHandle, sceneName);
            activeSceneChanged?.Invoke(previous, _active);
        }

        internal static void Reset()
        {
            activeSceneChanged = null;
            _active = new Scene(++_lastHandle, "Main");
        }
    }
}
