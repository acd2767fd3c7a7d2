/*
 * Represents one row of the device list. PopulateUI fills the labels and stores the device info
 * and fader, and a coroutine started in Awake waits for that info before marking the row
 * "Selected" if its serial matches the visualizer's active device. SetAsActiveDevice hands this
 * row's device to the visualizer and fades out the main UI.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Threading;

public class DeviceListEntry : MonoBehaviour
{
    /// <summary>
    /// The lock is static, so every entry shares it.
    /// </summary>
    private static Mutex _mut = new Mutex();

    [SerializeField]
    private TextMeshProUGUI _deviceType, _deviceSerial, _deviceFirmware;

    [SerializeField]
    private Button _selectDeviceButton;

    [SerializeField]
    private TextMeshProUGUI _selectDeviceButtonText;

    private LeapDiagnosticAPI.LeapDeviceInfo _deviceInfo;
    private Visualizer _visualizer;
    private FadeUI _mainUIFader;

    private void Awake()
    {
        _visualizer = FindObjectOfType<Visualizer>();
        StartCoroutine(UpdateButtonWhenInfoSet());
    }

    IEnumerator UpdateButtonWhenInfoSet()
    {
        // DeviceSerial stays null until PopulateUI stores the info, so this checks once per frame
        // until then.
        while (_deviceInfo.DeviceSerial == null)
            yield return new WaitForEndOfFrame();

        // If the device matches the active device, "select" the button
        if (_visualizer.ActiveDevice.DeviceSerial == _deviceInfo.DeviceSerial)
        {
            _selectDeviceButton.interactable = false;
            _selectDeviceButtonText.text = "Selected";
        }
    }

    public void PopulateUI(LeapDiagnosticAPI.LeapDeviceInfo info, LeapDiagnosticAPI.LeapDevice device, FadeUI mainFader)
    {
        _deviceType.text = _visualizer.GetDeviceTypeString(info.DeviceType);
        _deviceSerial.text = info.DeviceSerial;
        _deviceFirmware.text = $"Firmware version {info.DeviceFirmware}, {device.Clients} active client(s)";
        _mut.WaitOne();
        _deviceInfo = info;
        _mainUIFader = mainFader;
        _mut.ReleaseMutex();
    }

    /// <summary>
    /// This uses the info and fader stored by PopulateUI, so PopulateUI must run first.
    /// </summary>
    public void SetAsActiveDevice()
    {
        _visualizer.ActiveDevice = _deviceInfo;
        _mainUIFader.FadeOut();
    }
}
