// Stands in for the game engine: components, behaviours with coroutines, and the plain
// rendering parts (camera, renderer, material, textures), which keep what is set and draw nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                if (this is MonoBehaviour behaviour)
                    EngineHost.EnabledChanged(behaviour);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken, _started, _onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => EngineHost.StopCoroutine(routine);
        public void StopAllCoroutines() => EngineHost.StopAll(this);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal object _wait;
        internal int _frame;
        internal float _until;
        internal bool _done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public class Canvas : Behaviour
    {
        /// <summary>
        /// Empty here; Unity's version forces every canvas's layout and geometry to update at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        private Material _own;

        // The first use (or the first after sharedMaterial changed) gives the renderer its own copy;
        // a renderer without a material has none.
        public Material material
        {
            get
            {
                if (sharedMaterial is null)
                    return null;
                if (_own is null || !ReferenceEquals(sharedMaterial, _own))
                    sharedMaterial = _own = new Material(sharedMaterial);
                return _own;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Material() { }

        /// <summary>
        /// Copies only the name and the float properties; Unity's copy also takes the shader and
        /// all other properties.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            _floats = new Dictionary<string, float>(source._floats);
        }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0f;
    }

    public class Texture : Object { }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Size and depth are ignored and nothing is allocated; Release and DiscardContents do
        /// nothing, unlike Unity's, which free or discard GPU memory.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { }
        public void Release() { }
        public void DiscardContents() { }
    }

    public class Sprite : Object { }
}
