/*
 * Shows the head-mounted settings group only when the active device's type is the one string it
 * compares against and the tracking mode is HeadMounted, and lets a header button expand or
 * collapse the rows under it. Start subscribes to the Visualizer's device events and the
 * TrackingModeControl's mode event, and applies the current values at once. It then measures the
 * closed and expanded heights. Each event updates _usingLMC2 or _inHMDMode and calls Show with
 * both of them true. Expand switches the rows, the divider, the group height and the arrow
 * together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class XRSettingControl : MonoBehaviour
{
    [SerializeField]
    VerticalLayoutGroup _verticalLayoutGroup;
    RectTransform _groupRectTransform;
    [SerializeField]
    GameObject _divider;
    [SerializeField]
    RectTransform _xrSettingsHeader;
    [SerializeField]
    List<RectTransform> _xrSettingsObjects;

    [SerializeField]
    Image _dropdownArrow;

    Visualizer _visualizer;
    TrackingModeControl _trackingModeControl;

    public void Show(bool show)
    {
        if (gameObject == null) { return; } // Setup no longer exits

        gameObject.SetActive(show);

        // Comparing against the previous _shown means a hide and show always starts collapsed,
        // while a repeated call with the same value leaves the expansion alone.
        if (_shown != show)
        {
            Expand(false);
        }
        _shown = show;
    }

    private bool _shown = false;
    private bool _expanded = false;
    private float _settingsExpandedHeight;
    private float _settingsClosedHeight;

    public void ToggleExpansion()
    {
        Expand(!_expanded);
    }

    private void Expand(bool expand)
    {
        _expanded = expand;
        foreach (RectTransform rect in _xrSettingsObjects)
        {
            rect.gameObject.SetActive(expand);           
        }

        _divider.SetActive(expand);

        _groupRectTransform.sizeDelta = new Vector2(0, expand ? _settingsExpandedHeight : _settingsClosedHeight);

        // A scale of -1 on every axis turns the arrow round while the group is expanded.
        _dropdownArrow.rectTransform.localScale = expand ? Vector3.one * -1 : Vector3.one;
    }

    private void Start()
    {
        _visualizer = FindObjectOfType<Visualizer>();

        _visualizer.OnDeviceReadyChange += OnDeviceReadyChanged;
        _visualizer.OnActiveDeviceChangeComplete += OnDeviceChanged;
        OnDeviceChanged(_visualizer.ActiveDevice);

        _groupRectTransform = _verticalLayoutGroup.GetComponent<RectTransform>();

        _trackingModeControl = FindObjectOfType<TrackingModeControl>(true);
        _trackingModeControl.OnTrackingModeComplete += OnTrackingModeChanged;
        OnTrackingModeChanged(_trackingModeControl.trackingMode);

        _settingsClosedHeight = _xrSettingsHeader.sizeDelta.y;
        // Each settings row adds its own height plus one spacing, so a 40 header with one 40 row
        // and spacing 4 gives 84.
        _settingsExpandedHeight = _settingsClosedHeight + _verticalLayoutGroup.spacing * _xrSettingsObjects.Count;
        foreach (RectTransform rect in _xrSettingsObjects)
        {
            _settingsExpandedHeight += rect.sizeDelta.y;
        }

        Expand(false);
    }

    private void OnDestroy()
    {
        // Removes the handlers added in Start, so the Visualizer and mode control stop calling
        // into a destroyed object.
        _visualizer.OnDeviceReadyChange -= OnDeviceReadyChanged;
        _visualizer.OnActiveDeviceChangeComplete -= OnDeviceChanged;
        _trackingModeControl.OnTrackingModeComplete -= OnTrackingModeChanged;
    }

    bool _usingLMC2 = false;
    bool _inHMDMode = false;

    private void OnDeviceChanged(LeapDiagnosticAPI.LeapDeviceInfo deviceInfo)
    {
        if (gameObject == null) { return; }

        _usingLMC2 = deviceInfo.DeviceType == "Leap Motion Controller 2";
        Show(_usingLMC2 && _inHMDMode);
    }

    private void OnDeviceReadyChanged(bool state)
    {
        _usingLMC2 = _visualizer.ActiveDevice.DeviceType == "Leap Motion Controller 2";
        Show(_usingLMC2 && _inHMDMode);
    }

    private void OnTrackingModeChanged(TrackingModeControl.TrackingMode trackingMode)
    {
        if (gameObject == null) { return; }

        _inHMDMode = trackingMode == TrackingModeControl.TrackingMode.HeadMounted;
        Show(_usingLMC2 && _inHMDMode);
    }
}
