// Stands in for the game engine: time, application paths and version, screen size, logging, ping
// and scene loading.
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float fixedDeltaTime => 0.02f;
        public static float fixedUnscaledTime { get; internal set; }
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");
        public static bool isEditor => false;

        public static string version
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var v = (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
                return $"{v.Major}.{v.Minor}.{v.Build}";
            }
        }
    }

    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine("[info] " + message);
        public static void LogWarning(object message) => Console.Error.WriteLine("[warn] " + message);
        public static void LogError(object message) => Console.Error.WriteLine("[error] " + message);
    }

    // isDone turns true once a real ICMP echo reply came back.
    public sealed class Ping
    {
        private volatile bool _done;

        // An address that can't be pinged is never done, as in the engine.
        public Ping(string address)
        {
            var ping = new System.Net.NetworkInformation.Ping();
            try
            {
                ping.SendPingAsync(address, 1000).ContinueWith(t =>
                {
                    _done = t.Status == TaskStatus.RanToCompletion && t.Result.Status == IPStatus.Success;
                    ping.Dispose();
                });
            }
            catch (ArgumentException)
            {
                ping.Dispose();
            }
        }

        public bool isDone => _done;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex => 0;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene();

        // Destroys the scene at the end of this frame, then builds it again with the builder.
        public static void LoadScene(int sceneBuildIndex) => EngineHost._reload = true;
    }
}
