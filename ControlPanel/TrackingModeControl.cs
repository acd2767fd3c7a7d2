/*
 * Drives a tracking-mode dropdown with one option per TrackingMode value. A user pick disables the
 * dropdown and sets trackingMode, whose setter raises OnTrackingModeChanged. The dropdown stays
 * locked until ConfirmMode re-enables it, shows the mode without firing the listener and raises
 * OnTrackingModeComplete. When the visualizer finishes switching devices, the options are rebuilt
 * and the mode is confirmed from the service provider's current tracking mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using static Leap.Unity.LeapServiceProvider;

public class TrackingModeControl : MonoBehaviour
{
    public enum TrackingMode
    {
        Desktop,
        HeadMounted,
        Screentop
    }

    public Action<TrackingMode> OnTrackingModeChanged;
    public Action<TrackingMode> OnTrackingModeComplete;

    private Visualizer visualizer;

    /// <summary>
    /// Maps each mode to its dropdown index; it is rebuilt together with the options, so both
    /// always follow the same order.
    /// </summary>
    private Dictionary<TrackingMode, int> _trackingModeDropdownValue = new Dictionary<TrackingMode, int>();
    public TrackingMode trackingMode
    {
        get { return _trackingMode; }
        private set
        {
            _trackingMode = value;
            OnTrackingModeChanged?.Invoke(value);
        }
    }
    private TrackingMode _trackingMode;

    [SerializeField]
    TMP_Dropdown _dropdown;

    void Awake()
    {
        visualizer = FindObjectOfType<Visualizer>();

        visualizer.OnActiveDeviceChangeComplete += OnActiveDeviceChangeComplete;

        visualizer.OnDeviceReadyChange += OnDeviceReadyChanged;

        if (_dropdown != null)
        {
            UpdateAvailableDropdownOptions();
            _dropdown.onValueChanged.AddListener(delegate { ChangeTrackingMode(_dropdown.value); });
        }
    }

    private void UpdateAvailableDropdownOptions()
    {
        _dropdown.ClearOptions();
        var optionsToShow = (TrackingMode[])Enum.GetValues(typeof(TrackingMode));

        _trackingModeDropdownValue.Clear();
        for (int i = 0; i < optionsToShow.Count(); i++)
        {
            _trackingModeDropdownValue.Add(optionsToShow.ElementAt(i), i);
        }
        _dropdown.AddOptions(optionsToShow
            .Select(x => Regex.Replace(x.ToString(), "([a-z])_?([A-Z])", "$1 $2")).ToList());
    }

    void OnDestroy()
    {
        visualizer.OnActiveDeviceChangeComplete -= OnActiveDeviceChangeComplete;
        visualizer.OnDeviceReadyChange -= OnDeviceReadyChanged;
    }

    public void ChangeTrackingMode(int value)
    {
        SetInteractable(false);
        // Reverse lookup by index. An index with no entry yields a default pair, whose Key is
        // Desktop.
        trackingMode = _trackingModeDropdownValue.FirstOrDefault(x => x.Value == value).Key;
    }

    public void ConfirmMode(TrackingMode mode)
    {
        SetInteractable(true);
        // Setting the value without notify keeps ChangeTrackingMode from running again, which
        // would lock the dropdown and raise another change.
        _dropdown.SetValueWithoutNotify(_trackingModeDropdownValue[mode]);
        OnTrackingModeComplete?.Invoke(mode);
    }

    public void SetInteractable(bool interaction)
    {
        _dropdown.interactable = interaction;
    }

    //Called when you hit the reset button in the inspector
    private void OnValidate()
    {
        _dropdown = GetComponent<TMP_Dropdown>();
    }

    private void OnActiveDeviceChangeComplete(LeapDiagnosticAPI.LeapDeviceInfo leapDeviceInfo)
    {
        // Refresh the list of tracking modes in case the list is different for
        // the new device.
        UpdateAvailableDropdownOptions();

        // Close the dropdown list
        if (_dropdown.IsExpanded) { _dropdown.Hide(); }

        // Get initial values from service provider
        switch (visualizer.leapServiceProvider.GetTrackingMode())
        {
            case TrackingOptimizationMode.ScreenTop:
                ConfirmMode(TrackingMode.Screentop);
                break;
            // HMD and any provider mode not listed here both map to HeadMounted.
            case TrackingOptimizationMode.HMD:
            default:
                ConfirmMode(TrackingMode.HeadMounted);
                break;
            case TrackingOptimizationMode.Desktop:
                ConfirmMode(TrackingMode.Desktop);
                break;
        }
    }

    // This ensures we don't try to change tracking mode when the pane is not responding.
    private void OnDeviceReadyChanged(bool obj)
    {
        if (_dropdown.IsExpanded) { _dropdown.Hide(); }
    }
}
