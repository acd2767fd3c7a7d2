using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DeviceOrientationControl : MonoBehaviour
{
    int _deviceWeAreSetting = -1;

    [SerializeField]
    TMP_Dropdown _dropdown;

    LeapDiagnosticAPI _leapAPI;
    Visualizer _visualizer;

    private static System.Threading.Mutex _mut = new System.Threading.Mutex();
    private bool _valForDropdownChanged;
    private int _valForDropdown;

    void Start()
    {
        if (_dropdown == null) { return; }

        //Populate the dropdown menu with the camera orientations
        _dropdown.ClearOptions();
        _dropdown.AddOptions(
            ((LeapDiagnosticAPI.CameraOrientation[])System.Enum.GetValues(typeof(LeapDiagnosticAPI.CameraOrientation)))
            .Select(x => CultureInfo.CurrentCulture.TextInfo.ToTitleCase(x.ToString()))
            .ToList());

        _dropdown.onValueChanged.AddListener(delegate { ChangeApiSetting(_dropdown.value); });

        // Do not allow user to change orientation until device is ready
        _dropdown.interactable = false;

        _visualizer = FindObjectOfType<Visualizer>();
        _visualizer.OnActiveDeviceChanged += OnNewActiveDevice;

        _leapAPI = FindObjectOfType<LeapDiagnosticAPI>();
        _leapAPI.OnApiConnectionChange += OnApiConnectionChange;
    }

    private void OnNewActiveDevice(LeapDiagnosticAPI.LeapDeviceInfo deviceInfo)
    {
        _deviceWeAreSetting = deviceInfo.DeviceID;

        // Get Orientation from API to populate the dropdown appropriately
        _leapAPI.GetCameraOrientation(_deviceWeAreSetting, (orientation) => {
            UpdateDropdownValue((int)orientation);
        });
    }

    void OnApiConnectionChange(bool connected)
    {
        _mut.WaitOne();
        _deviceWeAreSetting = -1;
        _mut.ReleaseMutex();
    }

    public void ChangeApiSetting(int value)
    {
        // Wait for new values to be returned by API
        _dropdown.interactable = false;

        _leapAPI.SetCameraOrientation(_deviceWeAreSetting, (LeapDiagnosticAPI.CameraOrientation)value, (orientation) => {
            UpdateDropdownValue((int)orientation);
        });
    }

    private void UpdateDropdownValue(int val)
    {
        _mut.WaitOne();
        _valForDropdownChanged = true;
        _valForDropdown = val;
        _mut.ReleaseMutex();
    }


    void Update()
    {
        _mut.WaitOne();
        // Interactable only if 
        // A. We have a device that's ready
        // AND B. We have an API connection
        _dropdown.interactable = (_deviceWeAreSetting != -1 && _visualizer.leapServiceProvider.IsConnected());
        _mut.ReleaseMutex();

        if (_valForDropdownChanged)
        {
            _mut.WaitOne();
            _dropdown.interactable = true;
            if (_dropdown.value != _valForDropdown)
            {
                _dropdown.SetValueWithoutNotify(_valForDropdown);
            }
            _valForDropdownChanged = false;
            _mut.ReleaseMutex();
        }
    }
    //Called when you hit the reset button in the inspector
    private void OnValidate()
    {
        _dropdown = GetComponent<TMP_Dropdown>();
    }
}
