/*
 * Shows a warning when the active device's reported frame rate stops changing or stays low for too
 * long. Visualizer events for readiness and device switching set two gating flags, reset both
 * timers and hide the warning. FixedUpdate runs only while both flags are set, and it adds
 * fixed-step time to each timer.
 */
using UnityEngine;

public class USBHubWarning : MonoBehaviour
{
    [SerializeField] private Visualizer _visualizer;
    [SerializeField] private WarningControl _warningControl;
    private bool _deviceReady;
    private bool _deviceActive;
    private float _oldDeviceFrameRate = -1f;
    private float _currentHubTimer;
    private float _currentLowFPSTimer;
    [SerializeField] private float _hubWarningTimer = 2f;
    [SerializeField] private float _lowFPSTimer = 2f;
    [SerializeField] private string _warningString = "ultraleap_usb_hub";

    private void OnValidate()
    {
        if (_visualizer == null)
        {
            _visualizer = GetComponent<Visualizer>();
        }
        if (_warningControl == null)
        {
            _warningControl = FindObjectOfType<WarningControl>(true);
        }
    }

    private void Awake()
    {
        if (_visualizer != null)
        {
            _visualizer.OnDeviceReadyChange += OnDeviceReady;
            _visualizer.OnActiveDeviceChanged += OnDeviceChanged;
            _visualizer.OnActiveDeviceChangeComplete += OnActiveDeviceChangeComplete;
        }
    }

    private void OnActiveDeviceChangeComplete(LeapDiagnosticAPI.LeapDeviceInfo obj)
    {
        _deviceActive = true;
        ResetWarning();
    }

    private void OnDeviceChanged(LeapDiagnosticAPI.LeapDeviceInfo obj)
    {
        _deviceActive = false;
        ResetWarning();
    }

    private void OnDeviceReady(bool ready)
    {
        _deviceReady = ready;
        ResetWarning();
    }

    private void ResetWarning()
    {
        // -1 differs from any non-negative rate, so the next FixedUpdate sees a change and
        // restarts the hub timer from zero.
        _oldDeviceFrameRate = -1f;
        _currentHubTimer = 0f;
        _currentLowFPSTimer = 0f;
        _warningControl.HideWarning(_warningString);
    }

    private void FixedUpdate()
    {
        if (_deviceReady && _deviceActive)
        {
            // An unchanged reading is treated as stale. With the default 2 s limit, identical
            // readings lasting more than 2 s of fixed steps trigger the warning.
            if (_oldDeviceFrameRate != _visualizer.CurrentDeviceFPS)
            {
                _oldDeviceFrameRate = _visualizer.CurrentDeviceFPS;
                _currentHubTimer = 0f;
            }
            else
            {
                _currentHubTimer += Time.fixedDeltaTime;
            }

            // The low-rate threshold is 45 fps for one device type and 80 fps for all others.
            if (_visualizer.CurrentDeviceFPS < (_visualizer.ActiveDevice.DeviceType == "Leap Motion Controller 2" ? 45f : 80f))
            {
                _currentLowFPSTimer += Time.fixedDeltaTime;
            }
            else
            {
                _currentLowFPSTimer = 0f;
            }

            // If either timer passes its limit, the warning is shown; otherwise it is hidden on
            // every fixed step.
            if (_currentHubTimer > _hubWarningTimer || _currentLowFPSTimer > _lowFPSTimer)
            {
                _warningControl.ShowWarning(_warningString);
            }
            else
            {
                _warningControl.HideWarning(_warningString);
            }
        }
    }

}
