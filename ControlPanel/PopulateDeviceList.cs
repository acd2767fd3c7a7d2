/*
 * Keeps a UI list of connected tracking devices in step with the service provider's device count.
 * ReloadDeviceList starts a coroutine that asks the diagnostic API for the devices and then for
 * each device's info. When every info has arrived, a callback stores both lists under the static
 * mutex. Update holds the same mutex, picks up any pending result, copies it into CurrentDevices,
 * rebuilds the entries and sets LMC2USB2. It also hides the list button and fades out while no
 * device is known.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public class PopulateDeviceList : MonoBehaviour
{
    [SerializeField]
    private GameObject _connectedDevicePrefab;

    [SerializeField]
    private GameObject _connectedDeviceList;

    [SerializeField]
    private GameObject _buttonToShowDeviceList;

    private FadeUI _fader;
    private Visualizer _visualizer;
    private LeapDiagnosticAPI _leapAPI;
    /// <summary>
    /// Backs CurrentDevices; the two ToPopulate lists hold a pending reload result until Update
    /// consumes and clears it.
    /// </summary>
    private List<LeapDiagnosticAPI.LeapDeviceInfo> _deviceInfosPersistent = new List<LeapDiagnosticAPI.LeapDeviceInfo>();
    private List<LeapDiagnosticAPI.LeapDeviceInfo> _deviceInfosToPopulate = new List<LeapDiagnosticAPI.LeapDeviceInfo>();
    private List<LeapDiagnosticAPI.LeapDevice> _devicesToPopulate = new List<LeapDiagnosticAPI.LeapDevice>();
    private List<RectTransform> _rects;
    /// <summary>
    /// The provider's device count at the last reload; Update reloads whenever the live count
    /// differs.
    /// </summary>
    private int _deviceCount;
    private static Mutex _mut = new Mutex();

    public List<LeapDiagnosticAPI.LeapDeviceInfo> CurrentDevices => _deviceInfosPersistent;

    public bool LMC2USB2 { get; private set; }

    private void Awake()
    {
        _fader = GetComponent<FadeUI>();
        _visualizer = FindObjectOfType<Visualizer>();
        _leapAPI = FindObjectOfType<LeapDiagnosticAPI>();
        _rects = gameObject.GetComponentsInChildren<RectTransform>(true).ToList();

        _visualizer.OnLeapControllerChange += OnLeapControllerChange;
    }

    private void OnLeapControllerChange(Leap.Controller controller)
    {
        if (_fader.IsVisible)
        {
            ReloadDeviceList();
        }
    }

    private void Update()
    {
        if (_visualizer.leapServiceProvider == null) { return; }
        _mut.WaitOne();

        if (_deviceCount != _visualizer.leapServiceProvider.Devices.Count)
        {
            ReloadDeviceList();
        }

        if (_deviceInfosToPopulate.Count > 0)
        {
            // New infos are built field by field, so the persistent list keeps its entries after
            // the pending lists are cleared below.
            _deviceInfosPersistent = _deviceInfosToPopulate.ConvertAll(o => new LeapDiagnosticAPI.LeapDeviceInfo
            {
                DeviceFirmware = o.DeviceFirmware,
                DeviceID = o.DeviceID,
                DeviceSerial = o.DeviceSerial,
                DeviceType = o.DeviceType,
                DeviceUSBSpeed = o.DeviceUSBSpeed
            });

            ClearDeviceList();
            bool lmc2OverUsb2 = false;
            for (int i = 0; i < _deviceInfosToPopulate.Count; i++)
            {
                // Example: with three devices, one a Leap Motion Controller 2 at USB speed 2, the
                // flag is set and LMC2USB2 becomes true after the loop.
                if (_deviceInfosToPopulate[i].DeviceType == "Leap Motion Controller 2" && _deviceInfosToPopulate[i].DeviceUSBSpeed == 2)
                    lmc2OverUsb2 = true;
                AddDeviceToList(_deviceInfosToPopulate[i], _devicesToPopulate[i]);
            }
            LMC2USB2 = lmc2OverUsb2;

            foreach (RectTransform rect in _rects)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
            }

            _deviceInfosToPopulate.Clear();
            _devicesToPopulate.Clear();
        }

        _buttonToShowDeviceList.SetActive(_deviceInfosPersistent.Count > 0);
        if (_deviceInfosPersistent.Count <= 0)
            _fader.FadeOut();

        _mut.ReleaseMutex();
    }

    public void ReloadDeviceList()
    {
        LMC2USB2 = false;
        // Recording the count now keeps Update from starting another reload every frame while this
        // one is still pending.
        _deviceCount = _visualizer.leapServiceProvider.Devices.Count;
        StartCoroutine(ReloadDeviceListAsync((List<LeapDiagnosticAPI.LeapDeviceInfo> deviceInfos, List<LeapDiagnosticAPI.LeapDevice> devices) =>
        {
            _mut.WaitOne();
            _deviceInfosToPopulate = deviceInfos;
            _devicesToPopulate = devices;
            // Clearing here leaves CurrentDevices empty until Update refills it from the pending
            // lists.
            _deviceInfosPersistent.Clear();
            _mut.ReleaseMutex();
        }));
    }

    private IEnumerator ReloadDeviceListAsync(System.Action<List<LeapDiagnosticAPI.LeapDeviceInfo>, List<LeapDiagnosticAPI.LeapDevice>> result)
    {
        List<LeapDiagnosticAPI.LeapDeviceInfo> deviceInfos = new List<LeapDiagnosticAPI.LeapDeviceInfo>();
        List<LeapDiagnosticAPI.LeapDevice> devices = new List<LeapDiagnosticAPI.LeapDevice>();

        bool gotResult = false;
        int numDevices = 0;

        _leapAPI.GetDevices((returnedDevices) =>
        {
            gotResult = true;
            numDevices = returnedDevices.Count;
            devices = returnedDevices;

            foreach (LeapDiagnosticAPI.LeapDevice device in returnedDevices)
            {
                _leapAPI.GetDeviceInfo(device.DeviceID, (deviceInfo) =>
                {
                    deviceInfos.Add(deviceInfo);
                });
            }
        });

        // The first wait polls until the device list arrives, and the second until the info count
        // reaches the device count. With zero devices the second wait ends at once and empty lists
        // are delivered.
        while (!gotResult)
        {
            yield return new WaitForEndOfFrame();
        }

        while (deviceInfos.Count < numDevices)
        {
            yield return new WaitForEndOfFrame();
        }

        result(deviceInfos, devices);
    }

    public void ClearDeviceList()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed and every child
        // is reached by this loop.
        for (int i = 0; i < _connectedDeviceList.transform.childCount; i++)
        {
            Destroy(_connectedDeviceList.transform.GetChild(i).gameObject);
        }

        foreach (RectTransform rect in _rects)
        {
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }

    private void AddDeviceToList(LeapDiagnosticAPI.LeapDeviceInfo deviceInfo, LeapDiagnosticAPI.LeapDevice device)
    {
        GameObject connectedDevice = Instantiate(_connectedDevicePrefab, _connectedDeviceList.transform);
        connectedDevice.SetActive(true);
        connectedDevice.GetComponent<DeviceListEntry>().PopulateUI(deviceInfo, device, _fader);
    }
}
