/*
 * Shows one toast created by the activation panel. Show registers the instance in the panel's
 * NotificationUIs list, sets the text and icon, and fades in. Update then counts visible time
 * until the timeout and starts the fade-out. When the fade-out completes, the instance removes
 * itself from that list and destroys its game object. ResetTimeout restarts the countdown for
 * repeated single-instance notifications, and Remove ends it on the next Update.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// The most basic notification component that is responsible for fading in and out
/// notifications/alerts/etc. The component is meant to act as a base that the callers
/// of the Show() functions can use to realize richer notification systems.
/// </summary>
public class LicenseNotificationUI : MonoBehaviour
{
    #region GLOBAL VARIABLES
    [Header("UI Elements")]
    [SerializeField]
    private FadeUI _faderForNotifications = null;
    [SerializeField]
    private TextMeshProUGUI _notificationText = null;

    [Header("Notification Icons")]
    [SerializeField]
    private GameObject _errorIcon = null;
    [SerializeField]
    private GameObject _successIcon = null;
    [SerializeField]
    private GameObject _infoIcon = null;

    private float _timeSinceNotification = 0f;
    private float _timeToShowNotification = 5f;
    private LicenseActivationUI _activationUI = null;
    private LicenseActivationUI.Notification.NotificationType _notificationType;

    public LicenseActivationUI.Notification.NotificationType NotificationType { get { return _notificationType; } }
    #endregion


    #region PUBLIC FUNCTION(S)
    public void Show(LicenseActivationUI.Notification notification, float time, LicenseActivationUI ui)
    {
        _activationUI = ui;
        // Registration lets the panel find this instance by NotificationType for single-instance
        // reuse.
        _activationUI.NotificationUIs.Add(this);

        _notificationType = notification.Type;
        _timeToShowNotification = time;

        _notificationText.text = notification.Message;

        // Exactly one of the three icons is active for any IconType value.
        _errorIcon.SetActive(notification.Icon == LicenseActivationUI.Notification.IconType.ERROR);
        _infoIcon.SetActive(notification.Icon == LicenseActivationUI.Notification.IconType.INFO);
        _successIcon.SetActive(notification.Icon == LicenseActivationUI.Notification.IconType.SUCCESS);

        _faderForNotifications.FadeIn();
    }

    public void ResetTimeout()
    {
        _timeSinceNotification = 0f;
    }

    public void Remove()
    {
        // float.MaxValue exceeds any timeout, so the next visible Update starts the fade-out.
        _timeSinceNotification = float.MaxValue;
    }
    #endregion


    #region UNITY FUNCTION(S)
    private void Update()
    {
        // Time accumulates only while the fader reports visible.
        if (!_faderForNotifications.IsVisible)
            return;

        _timeSinceNotification += Time.deltaTime;
        if (_timeSinceNotification >= _timeToShowNotification)
        {
            _faderForNotifications.FadeOut();
            _faderForNotifications.FadeComplete += OnFadeComplete;
        }
    }
    #endregion


    #region HELPER FUNCTION(S)
    private void OnFadeComplete(bool visible)
    {
        // Only the completion of a fade-out removes and destroys the instance; a completed fade-in
        // is ignored.
        if (!visible)
        {
            _activationUI.NotificationUIs.Remove(this);
            Destroy(gameObject);
        }
    }
    #endregion
}
