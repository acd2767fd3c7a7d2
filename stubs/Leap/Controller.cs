// Stands in for the camera maker's engine plug-in (namespaces Leap, LeapInternal): the Controller is a client of the
// tracking-service stand-in at ws://127.0.0.1:1024/plugin; its events wait for LeapServiceProvider's Update.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using WebSocketSharp;

namespace LeapInternal
{
    public struct LEAP_VERSION
    {
        public int major, minor, patch;

        public override string ToString() => major + "." + minor + "." + patch;
    }

    public static class Connection
    {
        public static uint FlagForPolicy(Leap.Controller.PolicyFlag flag) => (uint)flag;
    }
}

namespace Leap
{
    public class Device
    {
        public enum DeviceType
        {
            TYPE_INVALID,
            TYPE_PERIPHERAL,
            TYPE_DRAGONFLY,
            TYPE_NIGHTCRAWLER,
            TYPE_RIGEL,
            TYPE_SIR170,
            TYPE_3DI,
            TYPE_LMC2
        }

        public uint DeviceID { get; internal set; }
        public string SerialNumber { get; internal set; }
        public DeviceType Type { get; internal set; }
        public float Baseline { get; internal set; } = 40f;

        internal static DeviceType TypeOf(string hardware) => hardware switch
        {
            "Leap Motion Controller 2" or "LMC2" => DeviceType.TYPE_LMC2,
            "LMC" => DeviceType.TYPE_PERIPHERAL,
            "SIR170" => DeviceType.TYPE_SIR170,
            "3Di" => DeviceType.TYPE_3DI,
            _ => DeviceType.TYPE_INVALID
        };
    }

    /// <summary>
    /// Holds only a palm position and rotation, unlike the Leap plug-in's Hand, which also
    /// describes the fingers and arm.
    /// </summary>
    public class Hand
    {
        public Vector3 PalmPosition;
        public Quaternion Rotation = Quaternion.identity;
    }

    public class Frame
    {
        public float CurrentFramesPerSecond;
        public List<Hand> Hands = new List<Hand>();
    }

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(Device device) => Device = device;

        public Device Device { get; }
    }

    public class PolicyEventArgs : EventArgs
    {
        public PolicyEventArgs(uint policies) => currentPolicies = policies;

        public uint currentPolicies { get; }
    }

    public class Controller : IDisposable
    {
        public enum PolicyFlag
        {
            POLICY_DEFAULT = 0,
            POLICY_OPTIMIZE_HMD = 1,
            POLICY_OPTIMIZE_SCREENTOP = 2
        }

        public event EventHandler<DeviceEventArgs> Device;
        public event EventHandler<DeviceEventArgs> DeviceLost;
        public event EventHandler<PolicyEventArgs> PolicyChange;

        private readonly object _lock = new object();
        private readonly Queue<Action> _events = new Queue<Action>();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly string _url;
        private volatile bool _disposed;
        private WebSocket _socket;
        private string _wanted, _open;
        private double _lastFrame = -1, _frameInterval;

        public Controller(string host = "127.0.0.1", int port = 1024)
        {
            _url = "ws://" + host + ":" + port + "/plugin";
            new Thread(Run) { IsBackground = true }.Start();
        }

        public bool IsServiceConnected { get; private set; }
        public bool IsConnected => IsServiceConnected && Devices.Count > 0;
        public LeapInternal.LEAP_VERSION ServiceVersion { get; private set; }
        public List<Device> Devices { get; private set; } = new List<Device>();
        internal Device OpenDevice => Devices.Find(d => d.SerialNumber == _open);
        internal uint Policies { get; private set; }
        internal long FrameCount { get; private set; }

        /// <summary>
        /// Always gives a frame with no hands and only a frame rate, unlike the Leap plug-in, whose
        /// Frame() returns the latest tracked hands.
        /// </summary>
        public Frame Frame()
        {
            lock (_lock)
                return new Frame
                {
                    CurrentFramesPerSecond = _frameInterval > 0 && _clock.Elapsed.TotalSeconds - _lastFrame < 0.5 ? (float)(1 / _frameInterval) : 0f
                };
        }

        public void Dispose()
        {
            _disposed = true;
            _socket?.Close();
        }

        internal void Open(string serial)
        {
            lock (_lock)
            {
                _wanted = serial;
                _open = null;
                OpenWanted();
            }
        }

        internal void SetMode(string mode) => Send(new JObject { ["type"] = "mode", ["mode"] = mode });

        // Raises the queued events; LeapServiceProvider calls it on the main thread.
        internal void Dispatch()
        {
            while (true)
            {
                Action raise;
                lock (_lock)
                {
                    if (_events.Count == 0)
                        return;
                    raise = _events.Dequeue();
                }
                raise();
            }
        }

        private void Send(JObject message)
        {
            try { _socket?.Send(message.ToString(Newtonsoft.Json.Formatting.None)); } catch (InvalidOperationException) { }
        }

        private void OpenWanted()
        {
            var serial = _wanted ?? Devices.FirstOrDefault()?.SerialNumber;
            if (serial != null && serial != _open && Devices.Exists(d => d.SerialNumber == serial))
                Send(new JObject { ["type"] = "open", ["serial"] = serial });
        }

        private void Run()
        {
            while (!_disposed)
            {
                var socket = new WebSocket(_url);
                socket.Log.Output = (d, s) => { };
                socket.OnMessage += (s, e) => Receive(e.Data);
                _socket = socket;
                socket.Connect();
                while (!_disposed && socket.ReadyState == WebSocketState.Open)
                    Thread.Sleep(100);
                socket.Close();
                lock (_lock)
                {
                    IsServiceConnected = false;
                    SetDevices(new List<Device>());
                }
                if (!_disposed)
                    Thread.Sleep(500);
            }
        }

        private void SetDevices(List<Device> devices)
        {
            var old = Devices;
            Devices = devices;
            foreach (var d in devices.Where(d => !old.Exists(o => o.SerialNumber == d.SerialNumber)))
                _events.Enqueue(() => Device?.Invoke(this, new DeviceEventArgs(d)));
            foreach (var d in old.Where(o => !devices.Exists(d => d.SerialNumber == o.SerialNumber)))
                _events.Enqueue(() => DeviceLost?.Invoke(this, new DeviceEventArgs(d)));
            if (!devices.Exists(d => d.SerialNumber == _open))
                _open = null;
            OpenWanted();
        }

        private void Receive(string data)
        {
            var message = JObject.Parse(data);
            lock (_lock)
            {
                switch ((string)message["type"])
                {
                    case "frame":
                        var now = _clock.Elapsed.TotalSeconds;
                        var dt = now - _lastFrame;
                        _frameInterval = _lastFrame < 0 || dt > 0.5 ? 0 : _frameInterval == 0 ? dt : _frameInterval + (dt - _frameInterval) * 0.1;
                        _lastFrame = now;
                        FrameCount++;
                        break;
                    case "version":
                        var v = ((string)message["version"]).Split('.').Select(int.Parse).ToArray();
                        ServiceVersion = new LeapInternal.LEAP_VERSION { major = v[0], minor = v[1], patch = v[2] };
                        IsServiceConnected = true;
                        break;
                    case "devices":
                        SetDevices(message["devices"].Select(d => new Device
                        {
                            DeviceID = (uint)d["id"], SerialNumber = (string)d["serial"], Type = Leap.Device.TypeOf((string)d["hardware"])
                        }).ToList());
                        break;
                    case "policy":
                        _open = (string)message["serial"];
                        var mode = (string)message["mode"];
                        var policies = Policies = (uint)(mode == "hmd" ? PolicyFlag.POLICY_OPTIMIZE_HMD : mode == "screentop" ? PolicyFlag.POLICY_OPTIMIZE_SCREENTOP : 0);
                        _events.Enqueue(() => PolicyChange?.Invoke(this, new PolicyEventArgs(policies)));
                        break;
                }
            }
        }
    }
}
