/*
 * Fills a label with either this app's version or the tracking service's version, retrying every
 * 0.1 seconds until the label is not empty.
 */
using TMPro;
using System.Collections;
using UnityEngine;

public class VersionNumber : MonoBehaviour
{
    [SerializeField]
    private ApplicationToGetVersion _app;
    private enum ApplicationToGetVersion {CONTROL_PANEL, TRACKING_SERVICE};

    private Visualizer _vis;
    private TextMeshProUGUI _text;

    private void Awake()
    {
        _vis = FindObjectOfType<Visualizer>();
        _text = GetComponentInChildren<TextMeshProUGUI>();
        _text.text = "";
        StartCoroutine(GetVersion());
    }

    /// <summary>
    /// Stops the retry loop when the object is destroyed.
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();
    }

    IEnumerator GetVersion()
    {
        // An empty label means the version is not yet known. Each attempt either fills the label
        // or clears it again.
        while (_text.text == "")
        {
            switch (_app)
            {
                case ApplicationToGetVersion.CONTROL_PANEL:
                    GetControlPanelVersion();
                    break;
                case ApplicationToGetVersion.TRACKING_SERVICE:
                    GetServiceVersion();
                    break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    void GetServiceVersion()
    {
        _text.text = _vis.leapServiceVersion.ToString();
        // A version of 0.0.0 is treated as not yet known and cleared, so the loop tries again.
        if (_text.text == "0.0.0")
        {
            _text.text = "";
        }
    }

    void GetControlPanelVersion()
    {
        _text.text = Application.version;
    }
}
