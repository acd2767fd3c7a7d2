// Stands in for the game engine's player: the life cycle (activation, Start, FixedUpdate, Update,
// coroutines, Destroy), cloning, and the frame loop that applies typed commands from standard input.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<GameObject> _all = new List<GameObject>();
        internal static bool _reload;
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly List<Coroutine> _routines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly ConcurrentQueue<string> _input = new ConcurrentQueue<string>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static Action _build;
        private static double _lastFrame;
        private static int _frame;
        private static bool _quit;

        #region Host API
        public static void Run(Action build)
        {
            _quit = false;
            Load(build);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    _input.Enqueue(line);
            }) { IsBackground = true }.Start();
            while (!_quit)
                Frame();
            // On quit the behaviours get only OnDisable and OnDestroy; no OnApplicationQuit
            // message is sent, unlike Unity.
            DestroyAll();
        }

        public static void Load(Action build)
        {
            _build = build;
            _lastFrame = _clock.Elapsed.TotalSeconds;
            build();
        }

        public static void Frame()
        {
            double wait = _lastFrame + 1.0 / 60 - _clock.Elapsed.TotalSeconds;
            if (wait > 0)
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = _clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)Math.Min(now - _lastFrame, 1.0 / 3);
            Time.time += Time.deltaTime;
            _lastFrame = now;
            _frame++;

            while (_input.TryDequeue(out var line))
                Command(line);
            // At most four fixed steps run in one frame, and then the fixed clock jumps to
            // Time.time so the missed steps are dropped; Unity instead limits catch-up through
            // Time.maximumDeltaTime, not through a count of steps.
            for (int n = 0; Time.fixedUnscaledTime + Time.fixedDeltaTime <= Time.time; n++)
            {
                if (n == 4)
                {
                    Time.fixedUnscaledTime = Time.time;
                    break;
                }
                Time.fixedUnscaledTime += Time.fixedDeltaTime;
                foreach (var b in Live().Where(b => b._started))
                    Send(b, "FixedUpdate");
            }
            foreach (var b in Live().Where(b => b._awoken && !b._started))
            {
                if (Alive(b) && !b._started)
                {
                    b._started = true;
                    if (Call(b, "Start") is IEnumerator routine)
                        b.StartCoroutine(routine);
                }
            }
            // Only Update is sent here; there is no LateUpdate pass, which Unity runs each frame
            // after Update and after resuming coroutines.
            foreach (var b in Live().Where(b => b._started))
                Send(b, "Update");
            foreach (var c in _routines.ToList())
            {
                if (!c._done && c._frame < _frame && (c._wait is WaitForSeconds ? Time.time >= c._until : c._wait is Coroutine child ? child._done : !(c._wait is WaitForEndOfFrame)))
                    Step(c);
            }
            foreach (var c in _routines.Where(c => c._wait is WaitForEndOfFrame).ToList())
            {
                if (!c._done)
                    Step(c);
            }
            var destroy = _toDestroy.ToList();
            _toDestroy.Clear();
            destroy.ForEach(DestroyNow);
            if (_reload)
            {
                _reload = false;
                DestroyAll();
                _build?.Invoke();
            }
        }

        public static string Command(string line)
        {
            string output;
            try
            {
                output = Apply(line.Trim());
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                output = "";
            }
            Console.Write(output);
            return output;
        }

        public static void Reset()
        {
            DestroyAll();
            _routines.Clear();
            _build = null;
            _reload = _quit = false;
            while (_input.TryDequeue(out _)) { }
        }

        public static void SetField(object target, string name, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var field = t.GetField(name, Declared);
                if (field != null && Serialized(field))
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException($"{target.GetType().Name} has no serialised field {name}");
        }
        #endregion

        #region Hierarchy and life cycle
        internal static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static List<GameObject> Tree()
        {
            var list = new List<GameObject>();
            foreach (var root in _all.Where(g => g.transform._parent is null).ToList())
                Walk(root, list);
            return list;
        }

        internal static List<GameObject> Subtree(GameObject g)
        {
            var list = new List<GameObject>();
            Walk(g, list);
            return list;
        }

        private static void Walk(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (var child in g.transform._children)
                Walk(child.gameObject, list);
        }

        private static List<MonoBehaviour> Live() =>
            Tree().Where(g => g.activeInHierarchy).SelectMany(g => g._comps.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        private static bool Alive(MonoBehaviour b) => !b._destroyed && b.enabled && b.gameObject.activeInHierarchy;

        private static void Send(MonoBehaviour b, string message)
        {
            if (Alive(b))
                Call(b, message);
        }

        // Finds the message by name on the class or its bases (private ones too) and calls it once.
        private static object Call(MonoBehaviour b, string message)
        {
            var type = b.GetType();
            if (!_methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, Declared, null, Type.EmptyTypes, null);
                _methods[(type, message)] = method;
            }
            try
            {
                return method?.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        internal static void Attach(Transform t, Transform parent)
        {
            t._parent?._children.Remove(t);
            t._parent = parent;
            parent?._children.Add(t);
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (g.activeInHierarchy == was)
                return;
            var subtree = Subtree(g);
            if (was)
            {
                foreach (var b in subtree.SelectMany(o => o._comps.OfType<MonoBehaviour>()).ToList())
                    Disable(b);
                return;
            }
            // The whole subtree is already active in the hierarchy: every Awake can find the others.
            foreach (var o in subtree)
            {
                foreach (var b in o._comps.OfType<MonoBehaviour>().ToList())
                    Wake(b);
            }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (b._destroyed || !b.gameObject.activeInHierarchy)
                return;
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b._onEnabled && !b._destroyed && b.gameObject.activeInHierarchy)
            {
                b._onEnabled = true;
                Call(b, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour b)
        {
            StopAll(b);
            if (b._onEnabled)
            {
                b._onEnabled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!b._awoken)
                return;
            if (b.enabled)
                Wake(b);
            else if (b._onEnabled)
            {
                b._onEnabled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void QueueDestroy(Object o)
        {
            if (o is not null && !_toDestroy.Contains(o))
                _toDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            // Destroying a Transform is silently ignored here, while Unity refuses it with an
            // error message.
            if (o is null || o._destroyed || o is Transform)
                return;
            if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    Disable(b);
                    if (b._awoken)
                        Call(b, "OnDestroy");
                }
                c.gameObject._comps.Remove(c);
            }
            else if (o is GameObject g)
            {
                var subtree = Subtree(g);
                var behaviours = subtree.SelectMany(x => x._comps.OfType<MonoBehaviour>()).ToList();
                behaviours.ForEach(Disable);
                foreach (var b in behaviours.Where(b => b._awoken))
                    Call(b, "OnDestroy");
                Attach(g.transform, null);
                foreach (var x in subtree)
                {
                    _all.Remove(x);
                    x._destroyed = true;
                    x._comps.ForEach(comp => comp._destroyed = true);
                }
            }
            o._destroyed = true;
        }

        private static void DestroyAll()
        {
            foreach (var root in _all.Where(g => g.transform._parent is null).ToList())
                DestroyNow(root);
            _toDestroy.Clear();
        }
        #endregion

        #region Coroutines
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner, _routine = routine };
            _routines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null)
                return;
            c._done = true;
            _routines.Remove(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in _routines.Where(c => ReferenceEquals(c._owner, owner)).ToList())
                StopCoroutine(c);
        }

        private static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c._routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                more = false;
            }
            if (!more || c._done)
            {
                StopCoroutine(c);
                return;
            }
            object wait = c._routine.Current;
            c._frame = _frame;
            if (wait is WaitForSeconds seconds)
                c._until = Time.time + seconds._seconds;
            if (wait is IEnumerator nested)
                wait = c._owner.StartCoroutine(nested);
            c._wait = wait;
        }
        #endregion

        #region Cloning
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                CopyFields(pair.Key, pair.Value, map);
            Attach(root.transform, parent);
            ActiveChanged(root, false);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name, source.transform.GetType()) { _activeSelf = source._activeSelf };
            map[source] = g;
            foreach (var c in source._comps)
            {
                if (c is Transform)
                {
                    map[c] = g.transform;
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = g;
                g._comps.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform._children)
                Attach(CloneTree(child.gameObject, map).transform, g.transform);
            return g;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null; t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared).Where(f => Serialized(f) && Serializable(f.FieldType)))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        private static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)
            || (t.IsArray ? Serializable(t.GetElementType())
            : t.IsGenericType ? t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])
            : t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);

        // Deep copy; references to objects of the cloned hierarchy point to their clones.
        private static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null:
                case string _:
                    return v;
                case Object o:
                    return map.TryGetValue(o, out var to) ? to : o;
                case UnityEventBase e:
                    return e.Clone(map);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                        array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList l:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l)
                        list.Add(CopyValue(x, map));
                    return list;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum)
                return v;
            var copy = t.IsValueType || t.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null
                ? FormatterServices.GetUninitializedObject(t)
                : Activator.CreateInstance(t, true);
            CopyFields(v, copy, map);
            return copy;
        }
        #endregion

        #region Typed commands
        private static string Apply(string line)
        {
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space), arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "":
                    return "";
                case "quit":
                    _quit = true;
                    return "";
                case "show":
                    return Show();
                case "click":
                    return Act<Button>(arg, b => b.onClick.Invoke());
                case "toggle":
                    return Act<Toggle>(arg, t => t.isOn = !t.isOn);
                case "choose":
                    int last = arg.LastIndexOf(' ');
                    return last > 0 && int.TryParse(arg.Substring(last + 1), out int n)
                        ? Act<TMP_Dropdown>(arg.Substring(0, last), d => d.value = n)
                        : "usage: choose PATH N\n";
                case "type":
                    // The path is the shortest prefix naming an object; the rest is the text.
                    var paths = Paths();
                    string path = arg, text = "";
                    for (int i = arg.IndexOf(' '); i > 0; i = arg.IndexOf(' ', i + 1))
                    {
                        if (paths.Any(p => p.path == arg.Substring(0, i)))
                        {
                            path = arg.Substring(0, i);
                            text = arg.Substring(i + 1);
                            break;
                        }
                    }
                    return Act<TMP_InputField>(path, f => f.text = text);
                default:
                    return $"unknown command: {command}\n";
            }
        }

        private static string Act<T>(string path, Action<T> act) where T : Selectable
        {
            var g = Paths().FirstOrDefault(p => p.path == path).g;
            if (g is null)
                return $"no object at {path}\n";
            var target = g.GetComponent<T>();
            if (target is null)
                return $"{path} has no {typeof(T).Name}\n";
            if (!g.activeInHierarchy)
                return $"{path} is inactive\n";
            if (!target.interactable)
                return $"{path} is not interactable\n";
            act(target);
            return "";
        }

        // Every object with its path: names joined by '/', same-named siblings told apart as Name[1], Name[2].
        private static List<(string path, GameObject g)> Paths()
        {
            var list = new List<(string, GameObject)>();
            AddPaths(_all.Where(g => g.transform._parent is null).ToList(), "", list);
            return list;
        }

        private static void AddPaths(List<GameObject> siblings, string prefix, List<(string, GameObject)> list)
        {
            var seen = new Dictionary<string, int>();
            foreach (var g in siblings)
            {
                seen.TryGetValue(g.name, out int k);
                seen[g.name] = k + 1;
                string path = prefix + (k == 0 ? g.name : $"{g.name}[{k}]");
                list.Add((path, g));
                AddPaths(g.transform._children.Select(c => c.gameObject).ToList(), path + "/", list);
            }
        }

        private static string Show()
        {
            var output = new StringBuilder();
            foreach (var (path, g) in Paths().Where(p => p.g.activeInHierarchy))
            {
                var line = new StringBuilder(path);
                foreach (var c in g._comps)
                {
                    line.Append(c switch
                    {
                        TMP_Text t => $" \"{t.text}\"",
                        Toggle t => t.isOn ? " [on]" : " [off]",
                        TMP_Dropdown d => $" <{string.Join("|", d.options.Select(o => o.text))}> = {(d.value < d.options.Count ? d.options[d.value].text : "")}",
                        TMP_InputField f => $" input=\"{f.text}\"",
                        Button _ => " (button)",
                        _ => "",
                    });
                }
                if (g._comps.OfType<Selectable>().Any(s => !s.interactable))
                    line.Append(" [disabled]");
                for (var t = g.transform; t is not null; t = t._parent)
                {
                    if (t.gameObject.GetComponent<CanvasGroup>() is CanvasGroup group && group.alpha <= 0f)
                    {
                        line.Append(" [hidden]");
                        break;
                    }
                }
                output.Append(line.Replace("\n", "\\n")).Append('\n');
            }
            return output.ToString();
        }
        #endregion
    }
}
