/*
 * Shows the tracking service status as a text label and a two-colour gradient dot. It subscribes
 * to ServiceStatus change events and also applies the current status at once, so the display is
 * correct before the first event.
 */
using TMPro;
using UnityEngine;
using Ultraleap.UI;

public class TrackingSoftwareStatus : MonoBehaviour
{
    public TextMeshProUGUI textMesh;
    public UIGradient serviceStatusDot;

    [SerializeField]
    private GradientColours stoppedGradient;

    [SerializeField]
    private GradientColours pausedGradient;

    [SerializeField]
    private GradientColours trackingGradient;

    [SerializeField]
    private GradientColours idleGradient;

    /// <summary>
    /// A colour pair copied into the UIGradient's two colours for one status.
    /// </summary>
    [System.Serializable]
    struct GradientColours
    {
        public Color color1;
        public Color color2;
    }

    private ServiceStatus _serviceStatus;

    void Start()
    {
        _serviceStatus = FindObjectOfType<ServiceStatus>();
        _serviceStatus.OnTrackingServiceStatusChange += OnTrackingServiceStatusChange;
        OnTrackingServiceStatusChange(_serviceStatus.Status);
    }

    void OnTrackingServiceStatusChange(ServiceStatus.TrackingServiceStatus currentServiceStatus)
    {
        // Idle is the fallback. IDLE_NODEVICES and IDLE_NOCLIENTS set only the text and keep the idle colours,
        // and any other status keeps the previous text with the idle colours.
        GradientColours gradientToSet = idleGradient;
        switch (currentServiceStatus)
        {
            case ServiceStatus.TrackingServiceStatus.STOPPED:
                textMesh.text = "Stopped";
                gradientToSet = stoppedGradient;
                break;
            case ServiceStatus.TrackingServiceStatus.PAUSED:
                textMesh.text = "Paused";
                gradientToSet = pausedGradient;
                break;
            case ServiceStatus.TrackingServiceStatus.TRACKING:
                textMesh.text = "Active";
                gradientToSet = trackingGradient;
                break;
            case ServiceStatus.TrackingServiceStatus.IDLE_NODEVICES:
                textMesh.text = "Idle [No Devices]";
                break;
            case ServiceStatus.TrackingServiceStatus.IDLE_NOCLIENTS:
                textMesh.text = "Idle [No Apps]";
                break;
        }

        serviceStatusDot.m_color1 = gradientToSet.color1;
        serviceStatusDot.m_color2 = gradientToSet.color2;
        // Marking the vertices dirty makes the graphic rebuild its mesh with the new colours.
        serviceStatusDot.uiGraphic.SetVerticesDirty();
    }
}
