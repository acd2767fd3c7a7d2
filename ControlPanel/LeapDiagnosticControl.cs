/*
 * Binds a UI Toggle to one service setting, chosen by the command field: images allowed, licence
 * acceptance or analytics. When the API connects it reads the current value, and when the user
 * flips the toggle it writes the new one. Every reply is staged under a mutex by
 * UpdateToggleValue. Update then applies it to the toggle, re-enables interaction and, for images
 * or licence, shows or hides the hand render or the licence panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Threading;

public class LeapDiagnosticControl : MonoBehaviour
{
    /// <summary>
    /// The lock is static, so all instances share it.
    /// </summary>
    static private Mutex mut = new Mutex();

    [SerializeField]
    private LeapDiagnosticAPI.CommandMethod command;

    [Header("For AllowImages control")]
    [SerializeField]
    private GameObject handRender = null;

    [Header("For Eula control")]
    [SerializeField]
    private FadeUI eulaFader = null;

    private Toggle _toggle;
    private LeapDiagnosticAPI _leapAPI;
    private bool _valForToggleChanged;
    private bool _valForToggle;

    private void Start()
    {
        _toggle = GetComponentInChildren<Toggle>();
        if (_toggle == null)
            return;

        _toggle.onValueChanged.AddListener(ChangeApiSetting);
        // The toggle stays disabled until the service replies with its current value.
        _toggle.interactable = false;

        _leapAPI = FindObjectOfType<LeapDiagnosticAPI>();
        _leapAPI.OnApiConnectionChange += OnApiConnectionChange;
    }

    private void OnApiConnectionChange(bool connected)
    {
        // The toggle is disabled on every connection change. After a disconnect it stays disabled
        // until a reply reaches Update.
        _toggle.interactable = false;
        if (!connected)
            return;

        switch (command)
        {
            case LeapDiagnosticAPI.CommandMethod.GetAllowImages:
            case LeapDiagnosticAPI.CommandMethod.SetAllowImages:
                _leapAPI.GetAllowImages(val => UpdateToggleValue(val));
                break;
            case LeapDiagnosticAPI.CommandMethod.GetEulaStatus:
            case LeapDiagnosticAPI.CommandMethod.SetEulaStatus:
                _leapAPI.GetEulaStatus(val => UpdateToggleValue(val));
                break;
            case LeapDiagnosticAPI.CommandMethod.GetAnalyticsEnabled:
            case LeapDiagnosticAPI.CommandMethod.SetAnalyticsEnabled:
                _leapAPI.GetAnalyticsEnabled(val => UpdateToggleValue(val));
                break;
            default:
                Debug.LogError($"Unsupported LeapDiagnosticControl command selected: {command}");
                break;
        }
    }

    public void ChangeApiSetting(bool value)
    {
        // Changes equal to the last reply are ignored. This also stops Update's own assignment of
        // isOn from writing the value back to the service.
        if (value == _valForToggle)
        {
            return;
        }
        // Interaction stays blocked until the service's reply comes back through
        // UpdateToggleValue.
        _toggle.interactable = false;
        switch (command)
        {
            case LeapDiagnosticAPI.CommandMethod.GetAllowImages:
            case LeapDiagnosticAPI.CommandMethod.SetAllowImages:
                _leapAPI.SetAllowImages(value, val => UpdateToggleValue(val));
                break;
            case LeapDiagnosticAPI.CommandMethod.GetEulaStatus:
            case LeapDiagnosticAPI.CommandMethod.SetEulaStatus:
                _leapAPI.SetEulaStatus(value, val => UpdateToggleValue(val));
                break;
            case LeapDiagnosticAPI.CommandMethod.GetAnalyticsEnabled:
            case LeapDiagnosticAPI.CommandMethod.SetAnalyticsEnabled:
                _leapAPI.SetAnalyticsEnabled(value, val => UpdateToggleValue(val));
                break;
            default:
                Debug.LogError($"Unsupported LeapDiagnosticControl command selected: {command}");
                break;
        }
    }

    private void UpdateToggleValue(bool val)
    {
        mut.WaitOne();
        _valForToggleChanged = true;
        _valForToggle = val;
        mut.ReleaseMutex();
    }

    private void Update()
    {
        // The flag is read without the lock as a quick exit, and the lock is taken only when there
        // is something to apply.
        if (!_valForToggleChanged)
            return;

        mut.WaitOne();
        _toggle.interactable = true;
        if (_toggle.isOn != _valForToggle)
        {
            _toggle.isOn = _valForToggle;
        }
        _valForToggleChanged = false;

        if (command == LeapDiagnosticAPI.CommandMethod.GetAllowImages || command == LeapDiagnosticAPI.CommandMethod.SetAllowImages)
        {
            handRender?.SetActive(_valForToggle);
        }

        if (command == LeapDiagnosticAPI.CommandMethod.SetEulaStatus || command == LeapDiagnosticAPI.CommandMethod.GetEulaStatus)
        {
            // An accepted licence hides the licence panel; otherwise the panel fades in.
            if (_toggle.isOn)
                eulaFader.FadeOut();
            else
                eulaFader.FadeIn(false);
        }
        mut.ReleaseMutex();
    }
}
