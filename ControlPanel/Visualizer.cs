/*
 * Tracks the tracking service connection and the selected device, updates status text, frame-rate
 * readouts and warnings, and relays tracking-mode changes between the UI and the service. Device
 * selections from the diagnostic API go through ActiveDevice's setter into a mutex-guarded queue.
 * Each Update applies the queued device to the service provider, then runs connection checks, the
 * frame-rate display and the device-info refresh, in that order. Controller policy-change events
 * set the detected tracking mode, decide whether a mode-changed warning appears, and raise the
 * device-change-complete event.
 */
using Leap;
using System.Collections;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using Leap.Unity;
using UnityEngine.UI;

public class Visualizer : MonoBehaviour
{
    [Header("Scene Controls")]
    [SerializeField] private TrackingModeControl _trackingModeControl;
    private TrackingModeControl.TrackingMode _mode;
    private TrackingModeControl.TrackingMode _userRequestedMode;
    [SerializeField] private CameraFeedControl _cameraFeedControl;

    [Header("Tracking")]
    [SerializeField] private LeapServiceProvider _serviceProvider;
    public LeapServiceProvider leapServiceProvider => _serviceProvider;
    [SerializeField] private GameObject _desktopRig;
    [SerializeField] private ActiveDeviceIcon _activeDeviceIcon;
    private Leap.Controller _leapController;
    public System.Action<Leap.Controller> OnLeapControllerChange;
    public Leap.Controller leapController 
    { 
        get => _leapController;
        private set 
        {
            // Detaches from the outgoing controller so its policy events no longer reach this
            // object, then notifies listeners of the new controller.
            if (_leapController != null)
            {
                _leapController.PolicyChange -= OnPolicyReady;
            }
            _leapController = value;
            OnLeapControllerChange?.Invoke(_leapController);

            if (_leapController != null)
            {
                // Removing the handler before adding it keeps it from being attached twice to the
                // same controller.
                _leapController.PolicyChange -= OnPolicyReady;
                _leapController.PolicyChange += OnPolicyReady;
            }
        }
    }
    private bool _serviceConnected;
    private bool _deviceConnected;
    /// <summary>
    /// Both flags are recomputed at the start of each UltraleapChecks call, so readiness reflects
    /// the current frame.
    /// </summary>
    private bool _deviceReady => _serviceConnected && _deviceConnected;
    public System.Action<bool> OnDeviceReadyChange;
    private bool _oldDeviceReady;
    private bool _deviceChanged;
    public float CurrentDeviceFPS { get; private set; }

    [Header("Status")]
    [SerializeField] private TextMeshProUGUI _deviceText;
    [SerializeField] private TextMeshProUGUI _applicationFrameRateText;
    [SerializeField] private TextMeshProUGUI _applicationMSText;
    private SmoothedFloat _appFramerate;
    [SerializeField] private TextMeshProUGUI _deviceFrameRateText;
    [SerializeField] private TextMeshProUGUI _deviceMSText;
    /// <summary>
    /// The frame-rate labels refresh at most once every 0.5 s of accumulated frame time.
    /// </summary>
    private float _frameRateUpdateDelay = 0.5f;
    private float _currentAppFrameRateDelay;
    private float _currentDeviceFrameRateDelay;

    [Header("Warnings")]
    [SerializeField] private WarningControl _warningControl;
    [SerializeField] private string _serviceDisconnectedMessage = "ultraleap_service";
    [SerializeField] private string _deviceDisconnectedMessage = "ultraleap_device";
    [SerializeField] private string _currentDeviceDisconnectedMessage = "ultraleap_device_disconnected";
    [SerializeField] private string _loadingModelMessage = "ultraleap_model_load";
    [SerializeField] private string _modelChangedMessage = "ultraleap_model_changed";
    [SerializeField] private string _lmc2usb2Message = "ultraleap_lmc2_usb2";
    [SerializeField] private float _warningDisplayTime = 5f;
    /// <summary>
    /// Set whenever the service or device drops, so the first mode report after reconnecting does
    /// not raise the mode-changed warning.
    /// </summary>
    private bool _ignoreFirstTracking = true;

    private string _currentDevice = "";
    public LeapInternal.LEAP_VERSION leapServiceVersion { get; private set; }
    private float _deviceLensOffset = 0;
    public float deviceLensOffset => _deviceLensOffset;
    public System.Action<float> OnDeviceOffsetChanged;
    private bool _deviceHasChanged;

    [Space]
    [SerializeField] private PopulateDeviceList deviceList;

    private LeapDiagnosticAPI.LeapDeviceInfo _disconnected;
    private LeapDiagnosticAPI.LeapDeviceInfo _activeDevice;
    private LeapDiagnosticAPI.LeapDeviceInfo _activeDeviceQueue;
    public LeapDiagnosticAPI.LeapDeviceInfo ActiveDevice
    {
        get
        {
            // While not ready, the getter returns the placeholder whose type is "Disconnected"
            // instead of the stored device.
            if (!_deviceReady) 
                return _disconnected;

            return _activeDevice;
        }
        set
        {
            //Queue to next frame as _leapController may not be provided
            _mut.WaitOne();
            _activeDeviceQueue = value;
            OnActiveDeviceChanged?.Invoke(value);
            _mut.ReleaseMutex();
        }
    }
    public System.Action<LeapDiagnosticAPI.LeapDeviceInfo> OnActiveDeviceChanged;
    public System.Action<LeapDiagnosticAPI.LeapDeviceInfo> OnActiveDeviceChangeComplete;

    /// <summary>
    /// Static, so all instances share one lock; it guards the queued device between the setter and
    /// ValidateDevice.
    /// </summary>
    private static Mutex _mut = new Mutex();

    #region Life Cycle

    void Start()
    {
        
    }

    void Awake()
    {
        _appFramerate = new SmoothedFloat(0f, 1f);
        _appFramerate.delay = 0.1f;

        _currentAppFrameRateDelay = _frameRateUpdateDelay;
        _currentDeviceFrameRateDelay = _frameRateUpdateDelay;

        var diagAPI = FindObjectOfType<LeapDiagnosticAPI>();
        diagAPI.OnActiveDeviceChanged += OnActiveDeviceChangedLDAPI;

        // This placeholder is returned by ActiveDevice while not ready; only its type is set.
        _disconnected = new LeapDiagnosticAPI.LeapDeviceInfo();
        _disconnected.DeviceType = "Disconnected";

        _trackingModeControl.OnTrackingModeChanged += TrackingModeChanged;
        // Mode selection starts disabled and is enabled by UpdateDeviceInfo once a ready device is
        // seen.
        _trackingModeControl.SetInteractable(false);

        leapController = leapServiceProvider.GetLeapController();
    }

    private void OnActiveDeviceChangedLDAPI(LeapDiagnosticAPI.LeapDeviceInfo info)
    {
        ActiveDevice = info;
    }

    void Update()
    {
        ValidateDevice();
        UltraleapChecks();
        UpdateRenderFrameRate();
        UpdateDeviceInfo();
    }

    void OnValidate()
    {
        _trackingModeControl = FindObjectOfType<TrackingModeControl>(true);
        _cameraFeedControl = FindObjectOfType<CameraFeedControl>(true);
        _warningControl = FindObjectOfType<WarningControl>(true);
    }

    void OnDestroy()
    {
        leapController = null;
    }

    #endregion

    /// <summary>
    /// Recovers device type text
    /// </summary>
    /// <param name="deviceType">Device type reported by the tracking service</param>
    /// <returns>Device name as string to display</returns>
    public string GetDeviceTypeString(Leap.Device.DeviceType deviceType)
    { 
        // TYPE_INVALID and any unlisted value both return "Unknown", and two type values share the
        // same label.
        switch (deviceType)
        {
            case Leap.Device.DeviceType.TYPE_INVALID:
            default:
                return "Unknown";
            case Leap.Device.DeviceType.TYPE_PERIPHERAL:
                return "Leap Motion Controller";
            case Leap.Device.DeviceType.TYPE_DRAGONFLY:
                return "Dragonfly";
            case Leap.Device.DeviceType.TYPE_NIGHTCRAWLER:
                return "Nightcrawler";
            case Leap.Device.DeviceType.TYPE_RIGEL:
            case Leap.Device.DeviceType.TYPE_SIR170:
                return "Stereo IR 170";
            case Leap.Device.DeviceType.TYPE_3DI:
                return "3Di";
            case Leap.Device.DeviceType.TYPE_LMC2:
                return "Leap Motion Controller 2";
        }
    }

    /// <summary>
    /// Maps short codes from the device list to display names; one full name is also accepted
    /// alongside its short code.
    /// </summary>
    public string GetDeviceTypeString(string deviceType)
    {
        switch (deviceType)
        {
            case "LMC":
                return "Leap Motion Controller";
            case "LMC2":
            case "Leap Motion Controller 2":
                return "Leap Motion Controller 2";
            case "SIR170":
                return "SIR170";
            case "3Di":
                return "3Di";
            default:
                return "Unknown";
        }
    }

    private void ValidateDevice()
    {
        // Picks up a controller the provider has replaced, which also moves the policy
        // subscription through the setter.
        if (leapController != leapServiceProvider.GetLeapController())
        {
            leapController = leapServiceProvider.GetLeapController();
        }

        _mut.WaitOne();
        // Devices are compared by serial, so a queued device with the same serial is not
        // reapplied. A change points the provider at the new serial and flags it for OnPolicyReady
        // to complete.
        if (_activeDeviceQueue.DeviceSerial != _activeDevice.DeviceSerial)
        {
            _activeDevice = _activeDeviceQueue;
            _serviceProvider.SpecificSerialNumber = _activeDevice.DeviceSerial;
            _deviceHasChanged = true;
        }
        _mut.ReleaseMutex();
    }

    private void UltraleapChecks()
    {
        // The flags are cleared first so that a missing controller leaves the component not ready.
        _serviceConnected = false;
        _deviceConnected = false;

        if (leapController == null)
        {
            return;
        }

        _serviceConnected = leapController.IsServiceConnected;
        _deviceConnected = leapController.IsConnected;

        leapServiceVersion = leapController.ServiceVersion;

        if (!_serviceConnected)
        {
            _ignoreFirstTracking = true;
            _warningControl.ShowWarning(_serviceDisconnectedMessage);
        }
        else
        {
            _warningControl.HideWarning(_serviceDisconnectedMessage);
        }
        if (!_deviceConnected)
        {
            _ignoreFirstTracking = true;
            _warningControl.ShowWarning(_deviceDisconnectedMessage);
        }
        else
        {
            _warningControl.HideWarning(_deviceDisconnectedMessage);
        }

        if (deviceList.LMC2USB2)
        {
            _warningControl.ShowWarning(_lmc2usb2Message);
        }
        else
        {
            _warningControl.HideWarning(_lmc2usb2Message);
        }

        if (_deviceReady)
        {
            // Looks up the provider's chosen serial. If it is absent, the first listed device the
            // controller reports becomes active through the setter, and it takes effect on the
            // next Update.
            var device = leapController.Devices
                .FirstOrDefault(o => o.SerialNumber == leapServiceProvider.SpecificSerialNumber);

            if (device == null)
            {
                for (int i = 0; i < deviceList.CurrentDevices.Count; i++)
                {
                    device = leapController.Devices
                        .FirstOrDefault(o => o.SerialNumber == deviceList.CurrentDevices[i].DeviceSerial);

                    if (device != null) 
                    {
                        ActiveDevice = deviceList.CurrentDevices[i];
                        break;
                    }
                }
            }

            if (device != null)
            {
                // The lens offset is half the baseline scaled by 1/1000; for example, a baseline
                // of 40 gives 0.02.
                _deviceLensOffset = device.Baseline / 2000f;
            }

            var newName = device == null ? "Unknown" : GetDeviceTypeString(device.Type);
            // A name change sets _deviceChanged so that UpdateDeviceInfo refreshes the label and
            // re-sends the lens offset.
            if (newName != _currentDevice)
            {
                _currentDevice = newName;
                _deviceChanged = true;
            }

            if (device == null)
            {
                _warningControl.ShowWarning(_currentDeviceDisconnectedMessage);
            }
            else
            {
                _warningControl.HideWarning(_currentDeviceDisconnectedMessage);
            }
        }
    }

    private void UpdateRenderFrameRate()
    {
        _appFramerate.Update(Time.deltaTime, Time.deltaTime);

        _currentAppFrameRateDelay += Time.deltaTime;
        if (_currentAppFrameRateDelay >= _frameRateUpdateDelay)
        {
            // The smoothed value is frame time in seconds, so its reciprocal is the fps; for
            // example, 0.016 s shows 62.50 fps and 16.00 ms.
            _applicationFrameRateText.text = "<b>" + (1f / _appFramerate.value).ToString("0.00") + "</b> fps";
            _applicationMSText.text = "<b>" + (_appFramerate.value * 1000f).ToString("0.00") + "</b> ms";

            _currentAppFrameRateDelay = 0;
        }
    }

    private void UpdateDeviceInfo()
    {
        _currentDeviceFrameRateDelay += Time.deltaTime;
        if (_deviceReady && _currentDeviceFrameRateDelay >= _frameRateUpdateDelay)
        {
            // The device rate is sampled only while ready, at most every 0.5 s. The ms value is
            // 1000 divided by the rate; for example, 120 fps gives 8.33 ms.
            CurrentDeviceFPS = leapController.Frame().CurrentFramesPerSecond;
            _deviceFrameRateText.text = "<b>" + CurrentDeviceFPS.ToString("0.00") + "</b> fps";
            _deviceMSText.text = "<b>" + ((1f / leapController.Frame().CurrentFramesPerSecond) * 1000f).ToString("0.00") + "</b> ms";

            _currentDeviceFrameRateDelay = 0;
        }

        // The label also refreshes whenever its text differs from the stored device name. A ready
        // refresh re-broadcasts the lens offset to listeners such as the offset renderer.
        if (_oldDeviceReady != _deviceReady || _deviceChanged || _deviceText.text != _currentDevice)
        {
            if (_deviceReady)
            {
                _deviceText.text = _currentDevice;
                _activeDeviceIcon.SetActiveDeviceIcon(_currentDevice);
                OnDeviceOffsetChanged?.Invoke(_deviceLensOffset);
                _deviceChanged = false;
            }
            else
            {
                _deviceText.text = "Disconnected";
                _activeDeviceIcon.SetActiveDeviceIcon(_deviceText.text);
            }
        }
        
        // The device readouts are replaced with N/A only on the transition to not ready.
        if (_oldDeviceReady != _deviceReady && _deviceReady == false)
        {
            _deviceFrameRateText.text = "<b>N/A</b>";
            _deviceMSText.text = "<b>N/A</b>";
        }

        // _oldDeviceReady is updated last because the checks above compare against the previous
        // frame's readiness.
        if (_oldDeviceReady != _deviceReady)
        {
            OnDeviceReadyChange?.Invoke(_deviceReady);
            _oldDeviceReady = _deviceReady;
        }

        _trackingModeControl.SetInteractable(_deviceReady && _deviceConnected && _serviceConnected);
    }

    private void OnPolicyReady(object sender, PolicyEventArgs args)
    {
        var oldMode = _mode;
        // Screentop takes precedence if both policy flags are set; if neither is set, the mode is
        // Desktop.
        if ((args.currentPolicies & ((uint)LeapInternal.Connection.FlagForPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_SCREENTOP))) > 0)
        {
            _mode = TrackingModeControl.TrackingMode.Screentop;
        }
        else if ((args.currentPolicies & ((uint)LeapInternal.Connection.FlagForPolicy(Controller.PolicyFlag.POLICY_OPTIMIZE_HMD))) > 0)
        {
            _mode = TrackingModeControl.TrackingMode.HeadMounted;
        }
        else
        {
            _mode = TrackingModeControl.TrackingMode.Desktop;
        }
        // A mode change the user did not request is adopted as the requested mode. The warning
        // appears only after the first report since a disconnect, and never during a device
        // switch.
        if (_deviceReady && oldMode != _mode && _mode != _userRequestedMode)
        {
            if(!_ignoreFirstTracking && !_deviceHasChanged)
            {
                _warningControl.ShowWarning(_modelChangedMessage, _warningDisplayTime);
            }
            _ignoreFirstTracking = false;
            _userRequestedMode = _mode;
        }
        else
        {
            _warningControl.HideWarning(_modelChangedMessage);
        }

        
        // A pending device switch completes on the first policy event received while ready, once
        // the mode is known.
        if (_deviceReady && _deviceHasChanged)
        {
            OnActiveDeviceChangeComplete?.Invoke(_activeDevice);
            _deviceHasChanged = false;
        }

        // Confirms the mode to the UI and clears the loading warning when the mode changed or
        // matches the request.
        if (oldMode != _mode || _mode == _userRequestedMode)
        {
            _warningControl.HideWarning(_loadingModelMessage);
            _trackingModeControl.ConfirmMode(_mode);
        }
    }

    private void TrackingModeChanged(TrackingModeControl.TrackingMode mode)
    {
        // Requesting the current mode only confirms it, without calling the service.
        if (_mode == mode)
        {
            _trackingModeControl.ConfirmMode(_mode);
            return;
        }

        if (leapController == null)
        {
            return;
        }

        // Recording the request before the service call lets OnPolicyReady tell a requested mode
        // change from an unrequested one.
        _userRequestedMode = mode;
        _warningControl.ShowWarning(_loadingModelMessage);

        switch (mode)
        {
            case TrackingModeControl.TrackingMode.Desktop:
                leapServiceProvider.ChangeTrackingMode(LeapServiceProvider.TrackingOptimizationMode.Desktop);
                return;
            case TrackingModeControl.TrackingMode.HeadMounted:
                leapServiceProvider.ChangeTrackingMode(LeapServiceProvider.TrackingOptimizationMode.HMD);
                return;
            case TrackingModeControl.TrackingMode.Screentop:
                leapServiceProvider.ChangeTrackingMode(LeapServiceProvider.TrackingOptimizationMode.ScreenTop);
                return;
        }
    }

   
}
