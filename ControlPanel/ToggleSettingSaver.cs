/*
 * Restores a toggle's saved state, or the default if nothing is saved, and saves every later
 * change.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ToggleSettingSaver : SettingSaver
{
    [SerializeField]
    private Toggle _toggle;

    [SerializeField]
    private bool _defaultState = true;

    private void Awake()
    {
        if (HasKey())
            _toggle.isOn = GetSettingBool();
        else
            _toggle.isOn = _defaultState;

        // The listener is added after the restore, so setting isOn above saves nothing.
        _toggle.onValueChanged.AddListener(OnValueChanged);
    }

    void OnValueChanged(bool value)
    {
        SaveSettingBool(value);
    }

    private void OnValidate()
    {
        _toggle = GetComponentInChildren<Toggle>();
    }
}
