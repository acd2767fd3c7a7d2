/*
 * Dropdown whose selected index is saved through SettingSaver. On wake it fills the options and
 * restores the saved index, or stores the default on first run. Later selections are saved and
 * passed to OnChangeIndex listeners.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DropdownControl : SettingSaver
{
    [SerializeField]
    private TMP_Dropdown _dropdown;

    [SerializeField]
    private List<string> _items = new List<string>();

    [SerializeField]
    private int _defaultValue;

    public Action<int> OnChangeIndex;

    public int Value
    {
        get { return _dropdown.value; }
    }

    private void Awake()
    {
        if (_dropdown != null)
        {
            _dropdown.ClearOptions();
            _dropdown.AddOptions(_items);
            _dropdown.onValueChanged.AddListener(UpdateOptions);
        }

        // Restoring without notify keeps UpdateOptions from firing, so listeners hear only user
        // changes.
        if (HasKey())
            _dropdown.SetValueWithoutNotify(GetSettingInt());
        else
        {
            _dropdown.SetValueWithoutNotify(_defaultValue);
            SaveSettingInt(_defaultValue);
        }
    }

    void UpdateOptions(int index)
    {
        SaveSettingInt(index);
        OnChangeIndex?.Invoke(index);
    }

    /// <summary>
    /// Editor hook that rebinds the field to the child dropdown whenever the inspector changes.
    /// </summary>
    private void OnValidate()
    {
        _dropdown = GetComponentInChildren<TMP_Dropdown>();
    }
}
