/*
 * Shows the OpenXR layer toggle only when TrackingServiceConfig reports OpenXR as installed. The
 * toggle tracks a registry value, under the implicit OpenXR API layers key, whose name contains
 * the search string. Flipping it runs Elevator.exe from streaming assets with an argument for the
 * new state, waits for the process to exit, then rereads the registry so the toggle shows what was
 * actually stored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using Microsoft.Win32;

public class UltraleapOpenXRToggle : MonoBehaviour
{
    private TrackingServiceConfig _config;

    private Toggle _toggle;

    private string registryPath = "SOFTWARE\\Khronos\\OpenXR\\1\\ApiLayers\\Implicit";
    private string registryKeyContains = "UltraleapHandTracking";

    /// <summary>
    /// This is set before ReSyncRegKey changes isOn. The ChangeOpenXRSetting call that the change
    /// triggers then clears it and returns without running the helper.
    /// </summary>
    bool shouldDoWithoutNotify = false;

    // Start is called before the first frame update
    void Start()
    {
        _config = FindObjectOfType<TrackingServiceConfig>();
        
        gameObject.transform.parent.parent.gameObject.SetActive(_config.OpenXRInstalled);

        if (!_config.OpenXRInstalled)
            return;
        
        _toggle = GetComponentInChildren<Toggle>();
        if (_toggle == null)
            return;

        _toggle.onValueChanged.AddListener(ChangeOpenXRSetting);

        ReSyncRegKey(true);
    }

    public void ChangeOpenXRSetting(bool value)
    {
        if (shouldDoWithoutNotify)
        {
            shouldDoWithoutNotify = false;
            return;
        }

        _toggle.interactable = false;
        if (!System.IO.File.Exists($"{Application.streamingAssetsPath}/Elevator.exe"))
        {
            Debug.LogError($"Elevator not found - not setting value.");
            ReSyncRegKey();
            return;
        }

        // On maps to "OXR0" and off to "OXR1", which matches ReSyncRegKey reading a stored 0 as
        // on.
        StartCoroutine(SetRegValue(value ? "OXR0" : "OXR1"));
    }

    IEnumerator SetRegValue(string to_set)
    {
        System.Diagnostics.Process config;
        try
        {
            config = System.Diagnostics.Process.Start($"{Application.streamingAssetsPath}/Elevator.exe", to_set);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            // The elevation prompt was declined, so nothing was stored.
            Debug.LogError($"Elevator not run - not setting value. {e.Message}");
            ReSyncRegKey();
            yield break;
        }
        while (!config.HasExited)
            yield return new WaitForEndOfFrame();
        config.Dispose();

        yield return new WaitForSeconds(0.1f);

        ReSyncRegKey();
    }

    string GetOpenXRRegistryKey()
    {
        using RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath);

        string chosenValueName = "";
        for (int i = 0; i < key.GetValueNames().Length; i++)
        {
            if (key.GetValueNames()[i].Contains(registryKeyContains))
            {
                chosenValueName = key.GetValueNames()[i];
                break;
            }
        }

        // If nothing matches, the empty name is returned to ReSyncRegKey, which reads it as off.
        if (chosenValueName == "")
        {
            Debug.LogError("Failed to find OpenXR config key, even though the option is shown in UI!");
            return "";
        }

        return chosenValueName;
    }

    void ReSyncRegKey(bool doWithoutNotif = false)
    {
        // Looked up before the key is opened: under Mono, disposing GetOpenXRRegistryKey's handle
        // drops the values of every other open handle to the same key.
        string valueName = GetOpenXRRegistryKey();
        using RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath);
        _toggle.interactable = true;
        // A stored value of 0 counts as on, and any other value counts as off.
        bool is_on = ((int)key.GetValue(valueName, 1) == 0);
        if (_toggle.isOn != is_on)
        {
            shouldDoWithoutNotify = true;
            _toggle.isOn = is_on;
        }
    }
}
