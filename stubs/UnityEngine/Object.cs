// Stands in for the game engine: the base of its objects, with "fake null" for destroyed ones,
// Destroy, Find and Instantiate.
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 660, 661
namespace UnityEngine
{
    public class Object
    {
        internal bool _destroyed;
        private string _name;

        /// <summary>
        /// In this stub, name stays readable and writable after Destroy, unlike Unity, which throws
        /// when a destroyed object is used.
        /// </summary>
        public virtual string name { get => _name; set => _name = value; }

        public static implicit operator bool(Object o) => o is not null && !o._destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!a && !b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => EngineHost.QueueDestroy(obj);
        public static void DestroyImmediate(Object obj) => EngineHost.DestroyNow(obj);
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object => EngineHost.Clone(original, parent);
        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => Find<T>(includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Find<T>(false).ToArray();

        private static IEnumerable<T> Find<T>(bool includeInactive) =>
            EngineHost.Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g._comps).OfType<T>();
    }
}
