/*
 * Mirrors the service's head-mount tilt correction setting on a slide toggle. The value is read
 * from LeapDiagnosticAPI on wake and written back when the user flips the toggle. Each result is
 * staged in two fields, and Update applies them to the toggle and raises LegacyToggleChanged.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Ultraleap.UI;
using System;

public class LegacyToggleControl : MonoBehaviour
{
    public Action<bool> LegacyToggleChanged;
    public bool UsingLegacyToggle { get { return _usingLegacyToggle; } }
    [SerializeField]
    private SlideToggle _toggle;
    private LeapDiagnosticAPI _leapAPI;
    private bool _usingLegacyToggle;
    /// <summary>
    /// The API callbacks set this flag, and Update clears it after applying _usingLegacyToggle, so
    /// only Update touches the toggle.
    /// </summary>
    private bool _legacyToggleUpdate;

    private void Awake()
    {
        _leapAPI = FindObjectOfType<LeapDiagnosticAPI>();
        _leapAPI.GetTiltHMDMountCorrection(value => { _usingLegacyToggle = value; _legacyToggleUpdate = true; LegacyToggleChanged?.Invoke(_usingLegacyToggle); });
        _toggle.onValueChanged.AddListener(OnToggleValueChanged);
    }

    void OnEnable()
    {
        if (_leapAPI == null)
        {
            _leapAPI = FindObjectOfType<LeapDiagnosticAPI>();
            _leapAPI.GetTiltHMDMountCorrection(value => { _usingLegacyToggle = value; _legacyToggleUpdate = true; LegacyToggleChanged?.Invoke(_usingLegacyToggle); });
        }
    }

    void OnToggleValueChanged(bool value)
    {
        _leapAPI.SetTiltHMDMountCorrection(value, newValue => {
            _usingLegacyToggle = value; _legacyToggleUpdate = true; LegacyToggleChanged?.Invoke(_usingLegacyToggle);
            // The callback first reports the requested value. If the service returns a different
            // one, it logs an error and reports the returned value, so listeners end with the
            // service's value.
            if (value != newValue)
            {
                Debug.LogError("Setting the Tilting Correction did not work!");
                _usingLegacyToggle = newValue;
                _legacyToggleUpdate = true;
                LegacyToggleChanged?.Invoke(_usingLegacyToggle);
            }
        });
    }

    void Update()
    {
        if (_legacyToggleUpdate == true)
        {
            _legacyToggleUpdate = false;
            // Setting without notify keeps OnToggleValueChanged from firing and sending the value
            // back to the service. The slide toggle's own OnValueChanged is then called directly.
            _toggle.SetIsOnWithoutNotify(_usingLegacyToggle);
            _toggle.OnValueChanged(_usingLegacyToggle, true);
        }
    }
}
