/*
 * Shows only the icon image whose deviceType string equals the given type and hides every other
 * icon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ActiveDeviceIcon : MonoBehaviour
{
    [System.Serializable]
    public struct DeviceIcon
    {
        public string deviceType;
        public Image image;
    }

    public List<DeviceIcon> deviceIcons = new List<DeviceIcon>();
    private Visualizer _visualizer;

    void Start()
    {
        _visualizer = FindObjectOfType<Visualizer>();
    }

    public void SetActiveDeviceIcon(string deviceType)
    {
        foreach (DeviceIcon icon in deviceIcons)
        {
            // The match is exact and case-sensitive. If no entry matches, every icon is hidden,
            // and if several entries share a type they are all shown.
            icon.image.gameObject.SetActive(icon.deviceType == deviceType);
        }
    }
}
