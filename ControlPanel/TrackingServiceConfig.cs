using System.IO;
using UnityEngine;

public class TrackingServiceConfig : MonoBehaviour
{
    /// <summary>
    /// Field names must match the JSON keys, because JsonUtility maps them by name. Only the two
    /// broadcast fields are read in this class.
    /// </summary>
    private struct Config
    {
        public bool allow_images;
        public bool allow_pause_resume;
        public bool auto_exposure_enabled;
        public string broadcast_server_ip;
        public string broadcast_server_port;
        public string camera_orientation;
        public bool diagnostic_client_scaling;
        public float left_mask_fraction;
        public float lower_mask_fraction;
        public bool paused;
        public float right_mask_fraction;
        public float upper_mask_fraction;
        public bool use_noise_correction;
        public bool use_squishy_hands;
    };

    /// <summary>
    /// Built with backslashes under the common application data folder, so it resolves as intended
    /// only on Windows.
    /// </summary>
    private string _pathToConfig = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Ultraleap\\HandTracker\\hand_tracker_config.json";
    private Config _trackerConfig;

    public string ServerIP
    {
        get {
            // Null and empty both fall back to the default. The port is returned as a string and
            // is not validated.
            if (_trackerConfig.broadcast_server_ip == null || _trackerConfig.broadcast_server_ip == "")
            {
                return "127.0.0.1";
            }
            return _trackerConfig.broadcast_server_ip;
        }
    }
    public string ServerPort
    {
        get {
            if (_trackerConfig.broadcast_server_port == null || _trackerConfig.broadcast_server_port == "")
            {
                return "1024";
            }
            return _trackerConfig.broadcast_server_port;
        }
    }
    /**
     * Bool - OpenXR Plugin installed
     */
    public bool OpenXRInstalled
    {
        get
        {
            // The registry is read on every access. The property returns true when any value name
            // under the implicit API layers key contains "UltraleapHandTracking".
            using Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Khronos\\OpenXR\\1\\ApiLayers\\Implicit");
            if (registryKey == null)
            {
                return false;
            }

            string[] values = registryKey.GetValueNames();
            foreach(string value in values)
            {
                if(value.Contains("UltraleapHandTracking"))
                {
                    return true;
                }
            }

            return false;
        }
    }

    private void Awake()
    {
        if (File.Exists(_pathToConfig)) {
            _trackerConfig = JsonUtility.FromJson<Config>(File.ReadAllText(_pathToConfig));
        }
    }
}
