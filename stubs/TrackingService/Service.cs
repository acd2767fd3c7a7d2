// Stands in for the hand-tracking service and its cameras: the diagnostic WebSocket API at "/", the plug-in's
// connection at "/plugin" (devices, tracking mode, frames) and the licence server, which always refuses.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace TrackingService
{
    public class Service
    {
        /// <summary>
        /// Every client is told this fixed version, unlike the tracking service, which reports its
        /// own installed version.
        /// </summary>
        public const string Version = "5.0.0";

        private class Camera
        {
            public int Id, UsbSpeed, Fps = 120;
            public string Hardware, Serial, Orientation = "normal", Mode = "desktop";
        }

        private readonly object _lock = new object();
        private readonly WebSocketServer _server;
        private readonly List<Camera> _cameras = new List<Camera>();
        private readonly List<Plugin> _plugins = new List<Plugin>();
        private readonly List<Diagnostic> _subscribers = new List<Diagnostic>();
        private readonly List<(string Key, string State)> _keys = new List<(string, string)>();
        private int _nextId = 1;
        private bool _eula, _allowImages = true, _analytics, _pause, _tilt;

        public Service(int port = 1024)
        {
            _server = new WebSocketServer(IPAddress.Loopback, port);
            _server.Log.Output = (d, s) => { };
            _server.AddWebSocketService<Diagnostic>("/", d => d.Service = this);
            _server.AddWebSocketService<Plugin>("/plugin", p => p.Service = this);
        }

        public void Start() => _server.Start();

        public void Stop() => _server.Stop();

        public string Command(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            if (parts[0] == "quit")
            {
                Stop();
                return "stopped";
            }
            string result;
            lock (_lock)
            {
                var cam = _cameras.Find(c => c.Serial == arg.Split(' ')[0]);
                switch (parts[0])
                {
                    case "plug":
                        var f = arg.Split(',');
                        if (f.Length != 3 || !int.TryParse(f[2], out var speed))
                            return "usage: plug HARDWARE NAME,SERIAL,USBSPEED";
                        cam = new Camera { Id = _nextId++, Hardware = f[0].Trim(), Serial = f[1].Trim(), UsbSpeed = speed };
                        _cameras.Add(cam);
                        result = "plugged " + cam.Serial + " as device " + cam.Id;
                        break;
                    case "unplug" when cam != null:
                        _cameras.Remove(cam);
                        _plugins.Where(p => p.Open == cam).ToList().ForEach(p => p.Open = null);
                        result = "unplugged " + cam.Serial;
                        break;
                    case "fps" when cam != null && int.TryParse(arg.Split(' ').Last(), out var fps) && fps > 0:
                        cam.Fps = fps;
                        return cam.Serial + " at " + fps + " fps";
                    default:
                        return "unknown: " + line + " (plug HARDWARE NAME,SERIAL,USBSPEED | unplug SERIAL | fps SERIAL N | quit)";
                }
            }
            var devices = DevicesMessage();
            foreach (var p in PluginsCopy())
                p.Push(devices);
            return result;
        }

        private List<Plugin> PluginsCopy()
        {
            lock (_lock)
                return _plugins.ToList();
        }

        private static string Message(string type, JToken payload, int status = 0) =>
            new JObject { ["type"] = type, ["status"] = status, ["payload"] = payload }.ToString(Newtonsoft.Json.Formatting.None);

        private bool Flag(ref bool flag, string type, JToken value)
        {
            if (type.StartsWith("Set"))
                flag = (bool)value;
            return flag;
        }

        private int Clients(Camera cam) => _plugins.Count(p => p.Open == cam);

        // One diagnostic request: the reply to the sender, then any messages for the subscribers.
        private void Diagnose(Diagnostic from, string data)
        {
            var req = JObject.Parse(data);
            var type = (string)req["type"];
            var p = req["payload"] as JObject;
            JToken payload;
            string push = null, note = null;
            lock (_lock)
            {
                var cam = _cameras.Find(c => c.Id == (int?)p?["device_id"]);
                switch (type)
                {
                    case "GetDevices":
                        payload = new JArray(_cameras.Select(c => new JObject
                        {
                            ["device_id"] = c.Id, ["type"] = "USB", ["clients"] = Clients(c), ["streaming"] = Clients(c) > 0 && !_pause
                        }));
                        break;
                    case "GetDeviceInfo":
                    case "GetCameraOrientation":
                    case "SetCameraOrientation":
                        if (cam == null)
                        {
                            from.Push(Message(type, new JObject { ["device_id"] = p?["device_id"] }, 1));
                            return;
                        }
                        if (type == "SetCameraOrientation")
                            cam.Orientation = (string)p["camera_orientation"];
                        // The firmware is reported as a fixed 1.0.0, unlike the tracking service,
                        // which reports what the camera actually runs.
                        payload = type != "GetDeviceInfo"
                            ? new JObject { ["device_id"] = cam.Id, ["camera_orientation"] = cam.Orientation }
                            : new JObject
                            {
                                ["device_id"] = cam.Id, ["device_hardware"] = cam.Hardware, ["device_serial"] = cam.Serial,
                                ["device_firmware"] = "1.0.0", ["device_usb_speed"] = cam.UsbSpeed
                            };
                        break;
                    case "GetServerInfo":
                        payload = new JObject { ["server_version"] = Version };
                        break;
                    case "GetEulaStatus":
                    case "SetEulaStatus":
                        payload = new JObject { ["eula_accepted"] = Flag(ref _eula, type, p?["eula_accepted"]) };
                        break;
                    case "GetTiltHMDMountCorrection":
                    case "SetTiltHMDMountCorrection":
                        payload = new JObject { ["tilt_correction"] = Flag(ref _tilt, type, p?["tilt_correction"]) };
                        break;
                    case "GetAllowImages":
                    case "SetAllowImages":
                        payload = Flag(ref _allowImages, type, req["payload"]);
                        break;
                    case "GetAnalyticsEnabled":
                    case "SetAnalyticsEnabled":
                        payload = Flag(ref _analytics, type, req["payload"]);
                        break;
                    case "GetPause":
                    case "SetPause":
                        payload = Flag(ref _pause, type, req["payload"]);
                        break;
                    case "GetSystemLicenseCapability":
                        payload = new JObject { ["license_management_enabled"] = true, ["writeable_license_keys"] = true };
                        break;
                    case "GetLicenseInfo":
                        payload = new JObject
                        {
                            ["license_keys"] = new JArray(_keys.Select(k => new JObject
                            {
                                ["license_key"] = k.Key, ["license_type"] = "", ["license_state"] = k.State,
                                ["license_feature_flags"] = new JArray(), ["activations"] = new JArray()
                            }))
                        };
                        break;
                    case "AddLicenseKey":
                        var key = (string)p?["license_key"] ?? "";
                        // A key never activates here: with no camera it gets Camera Not Connected,
                        // and otherwise Failed. The tracking service instead asks the licence
                        // server, which can accept a valid key.
                        var state = _cameras.Count == 0 ? "Camera Not Connected" : "Failed";
                        _keys.RemoveAll(k => k.Key == key);
                        _keys.Add((key, state));
                        payload = new JObject { ["license_key"] = key };
                        push = Message("ActivationInfo", new JObject
                        {
                            ["license_key"] = key, ["license_type"] = "", ["license_state"] = state, ["license_feature_flags"] = new JArray(),
                            ["issue_date"] = "", ["camera_serial"] = _cameras.FirstOrDefault()?.Serial ?? ""
                        });
                        note = Message("Notification", "License error: " + (_cameras.Count == 0 ? "Camera not connected" : "Activation refused by the licence server"));
                        break;
                    case "RemoveLicenseKey":
                        var removeKey = (string)p?["license_key"];
                        payload = new JObject { ["removed_count"] = _keys.RemoveAll(k => removeKey == "-1" || k.Key == removeKey) };
                        break;
                    case "SubscribeActivationInfo":
                        if (!_subscribers.Contains(from))
                            _subscribers.Add(from);
                        return;
                    default:
                        return;
                }
            }
            from.Push(Message(type, payload));
            if (push == null)
                return;
            List<Diagnostic> subscribers;
            lock (_lock)
                subscribers = _subscribers.ToList();
            foreach (var s in subscribers)
            {
                s.Push(push);
                s.Push(note);
            }
        }

        private string DevicesMessage()
        {
            lock (_lock)
                return new JObject
                {
                    ["type"] = "devices",
                    ["devices"] = new JArray(_cameras.Select(c => new JObject { ["id"] = c.Id, ["serial"] = c.Serial, ["hardware"] = c.Hardware }))
                }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private string PolicyMessage(Camera cam) =>
            new JObject { ["type"] = "policy", ["serial"] = cam.Serial, ["mode"] = cam.Mode }.ToString(Newtonsoft.Json.Formatting.None);

        // One message from the plug-in: open a device by serial, or set the open device's tracking mode.
        private void FromPlugin(Plugin from, string data)
        {
            var req = JObject.Parse(data);
            List<Plugin> to;
            Camera cam;
            lock (_lock)
            {
                if ((string)req["type"] == "open")
                {
                    from.Open = _cameras.Find(c => c.Serial == (string)req["serial"]);
                    to = new List<Plugin> { from };
                }
                else if ((string)req["type"] == "mode" && from.Open != null)
                {
                    from.Open.Mode = (string)req["mode"];
                    to = _plugins.Where(p => p.Open == from.Open).ToList();
                }
                else
                    return;
                cam = from.Open;
            }
            if (cam != null)
                to.ForEach(p => p.Push(PolicyMessage(cam)));
        }

        // Frames of the connection's open device at its frame rate; none while the service is paused.
        private void SendFrames(Plugin plugin)
        {
            var clock = Stopwatch.StartNew();
            var next = 0.0;
            while (plugin.Alive)
            {
                int fps;
                lock (_lock)
                    fps = plugin.Open == null || _pause ? 0 : plugin.Open.Fps;
                var now = clock.Elapsed.TotalSeconds;
                if (fps == 0 || now < next)
                {
                    Thread.Sleep(fps == 0 ? 10 : Math.Max(1, (int)((next - now) * 1000)));
                    if (fps == 0)
                        next = clock.Elapsed.TotalSeconds;
                    continue;
                }
                // Each frame is sent with no hand data, unlike the tracking service, whose frames
                // carry the tracked hands.
                plugin.Push("{\"type\":\"frame\"}");
                next = Math.Max(next + 1.0 / fps, now - 0.1);
            }
        }

        private class Diagnostic : WebSocketBehavior
        {
            public Service Service;

            public void Push(string message)
            {
                try { Send(message); } catch (InvalidOperationException) { }
            }

            protected override void OnMessage(MessageEventArgs e) => Service.Diagnose(this, e.Data);

            protected override void OnClose(CloseEventArgs e)
            {
                lock (Service._lock)
                    Service._subscribers.Remove(this);
            }
        }

        private class Plugin : WebSocketBehavior
        {
            public Service Service;
            public Camera Open;
            public volatile bool Alive = true;

            public void Push(string message)
            {
                try { Send(message); } catch (InvalidOperationException) { }
            }

            protected override void OnOpen()
            {
                lock (Service._lock)
                    Service._plugins.Add(this);
                Push(new JObject { ["type"] = "version", ["version"] = Version }.ToString(Newtonsoft.Json.Formatting.None));
                Push(Service.DevicesMessage());
                new Thread(() => Service.SendFrames(this)) { IsBackground = true }.Start();
            }

            protected override void OnMessage(MessageEventArgs e) => Service.FromPlugin(this, e.Data);

            protected override void OnClose(CloseEventArgs e)
            {
                Alive = false;
                lock (Service._lock)
                    Service._plugins.Remove(this);
            }
        }
    }
}
