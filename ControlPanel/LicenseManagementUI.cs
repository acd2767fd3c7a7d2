/*
 * Coordinates three child panels under one faded container. While the container is visible, a
 * coroutine checks each second for internet and a tracking device. It passes the result as gating
 * flags to the gating and activation panels, and shows the activation panel only when nothing is
 * missing. When an active Gemini Pro license arrives while the activation panel is up, the
 * container swaps to the activated panel, whose own OnHide then hides the whole container. A
 * second coroutine waits for the Leap controller so device connect and loss events can trigger
 * license refreshes.
 */
using Leap;
using Leap.Unity;
using static LeapDiagnosticAPI.CommandWithPayload.Payload;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The highest level component for managing the Licensing UI of the Diagnostics
/// Client. This component acts as a container in the hierarchy, managing the
/// more specific components. It implements several show/hide methods to easily 
/// execute the desired functionality from external components.
/// </summary>
public class LicenseManagementUI : MonoBehaviour
{
    [SerializeField]
    private LicenseGatingUI _gatingUI;
    [SerializeField]
    private LicenseActivationUI _activationUI;
    [SerializeField]
    private LicenseActivatedUI _activatedUI;


    private FadeUI _fader;

    private Coroutine _gateCheck;

    private Controller _leapController;
    private LeapServiceProvider _leapProvider;

    public Action OnShow = null;
    public Action OnHide = null;

    private void Awake()
    {
        Licensing.Instance.OnLicenseUpdated += OnLicenseUpdated;

        // The activated panel hides itself after its timer; this link makes that close the whole
        // container.
        _activatedUI.OnHide += OnActivatedUIHide;

        _fader = GetComponent<FadeUI>();

        _leapProvider = FindObjectOfType<LeapServiceProvider>();
        StartCoroutine(GetController());
    }

    public void Show()
    {
        if (_fader.IsVisible) return;

        _fader.FadeIn();
        // The handle is kept so that Hide and a Pro activation can stop the loop.
        _gateCheck = StartCoroutine(CheckActivationGates());

        OnShow?.Invoke();
    }

    public void Hide()
    {
        if (!_fader.IsVisible) return;

        _fader.FadeOut();
        CancelGateCheck();

        _activatedUI.Hide();
        _gatingUI.Hide();
        _activationUI.Hide();

        OnHide?.Invoke();
    }

    private void OnLicenseUpdated(LicenseInfo? info)
    {
        // Ignored unless both the container and the activation panel are visible, so license
        // changes at other times don't switch panels.
        if (!_fader.IsVisible || !_activationUI.Visible) return;

        if (Licensing.Instance.License.HasValue)
        {
            if (Licensing.Instance.License.Value.IsGeminiPro && Licensing.Instance.License.Value.LicenseState == LicenseInfo.State.ACTIVE)
            {
                CancelGateCheck();

                _gatingUI.Hide();
                _activationUI.Hide();
                _activatedUI.Show();
            }
        }
    }

    private void OnActivatedUIHide()
    {
        Hide();
    }

    private IEnumerator CheckActivationGates()
    {
        while (true)
        {
            BaseLicenseManagementUI.GatingType flags = BaseLicenseManagementUI.GatingType.NONE;
            // Internet is tested first and the device only when connected, so at most one of
            // INTERNET or DEVICE is set on each pass.
            if (!Licensing.Instance.Ping.Connected)
                flags |= BaseLicenseManagementUI.GatingType.INTERNET;
            else if (_leapController == null || _leapController.Devices.Count == 0)
                flags |= BaseLicenseManagementUI.GatingType.DEVICE;

            _gatingUI.SetFlags(flags);
            _activationUI.SetFlags(flags);

            if (flags == BaseLicenseManagementUI.GatingType.NONE && !_activationUI.Visible)
                _activationUI.Show();
            else if (flags != BaseLicenseManagementUI.GatingType.NONE && _activationUI.Visible)
                _activationUI.Hide();

            yield return new WaitForSeconds(1f);
        }
    }

    private void CancelGateCheck()
    {
        if (_gateCheck != null)
        {
            StopCoroutine(_gateCheck);
            // Clearing the handle makes a second call do nothing.
            _gateCheck = null;
        }
    }

    private IEnumerator GetController()
    {
        while (true)
        {
            // Polls once per frame end until the provider returns a controller. A missing provider
            // keeps the reference null.
            while (_leapController == null)
            {
                yield return new WaitForEndOfFrame();
                _leapController = _leapProvider?.GetLeapController();
            }

            _leapController.Device += DeviceStateChanged;
            _leapController.DeviceLost += DeviceStateChanged;

            while (_leapController != null)
                yield return new WaitForEndOfFrame();
        }
    }

    private void DeviceStateChanged(object sender, DeviceEventArgs e)
    {
        // Device connects and losses refresh the license info, so states such as
        // CAMERA_NOT_CONNECTED follow the hardware.
        Licensing.Instance.RefreshLicenseInfo();
    }
}
