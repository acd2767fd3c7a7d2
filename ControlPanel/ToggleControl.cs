/*
 * Toggle whose state is saved through SettingSaver. On wake it restores the saved state, or stores
 * the default on first run. Each user change is saved and passed to OnChangeValue listeners.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ToggleControl : SettingSaver
{
    [SerializeField]
    private Toggle _toggle;

    [SerializeField]
    private bool _defaultValue;

    public Action<bool> OnChangeValue;

    public bool Value
    {
        get { return _toggle.isOn; }
    }

    private void Awake()
    {
        if (_toggle != null)
        {
            _toggle.onValueChanged.AddListener(UpdateValue);
        }

        // Setting without notify means the restore neither saves again nor fires listeners.
        if (HasKey())
            _toggle.SetIsOnWithoutNotify(GetSettingBool());
        else
        {
            _toggle.SetIsOnWithoutNotify(_defaultValue);
            SaveSettingBool(_defaultValue);
        }
    }

    void UpdateValue(bool value)
    {
        SaveSettingBool(value);
        OnChangeValue?.Invoke(value);
    }

    private void OnValidate()
    {
        _toggle = GetComponentInChildren<Toggle>();
    }
}
