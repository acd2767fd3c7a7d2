/*
 * Drives the license key form. A button press either adds a key, when no license exists, or
 * removes the current one. Update then polls the licensing service every 0.2 seconds until
 * OnLicenseUpdated or a service error ends the check. Callbacks from the diagnostic API and the
 * licensing service only set shared fields (_queuedNotif, _checkLicenses, _refreshUI) under a
 * static mutex, and Update turns those into notification instances, polling and a UI refresh. The
 * outcome message is chosen by comparing the new license state with the state captured when the
 * button was pressed.
 */
using static LeapDiagnosticAPI.CommandWithPayload.Payload;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base component for the activation half of the Licensing UI. It is responsible
/// for taking in an input field, periodically checking if licenses have been updated,
/// and displaying the correct notifications through logic.
/// </summary>
public class LicenseActivationUI : BaseLicenseManagementUI
{
    /// <summary>
    /// Inspector-configured message. Type is both the lookup key used by QueueNotification and the
    /// match key used for single-instance reuse in Update.
    /// </summary>
    [Serializable]
    public class Notification
    {
        public enum IconType
        {
            SUCCESS,
            INFO,
            ERROR
        }

        public enum NotificationType
        {
            ADD_KEY_WRONG_RESPONSE,
            REMOVE_KEY_WRONG_RESPONSE,
            ACTIVATION_SUCCESS,
            ACTIVATION_IN_PROGRESS,
            ACTIVATION_FAILURE,
            DEACTIVATION_SUCCESS,
            DEACTIVATION_IN_PROGRESS,
            DEACTIVATION_FAILURE,
            ACTIVATION_FAILURE_LICENSE_EXPIRED,
            CANT_ACTIVATE_NO_CAM,
            CANT_ACTIVATE_NO_INTERNET,
            CANT_ACTIVATE_NO_CAM_OR_INTERNET,
            ACTIVATION_FAILURE_NOT_GEMINI_PRO_LICENSE,
            ACTIVATION_FAILURE_WRONG_CAM,
            SERVICE_NOTIFICATION,
            EMPTY_STRING_ENTERED
        }

        public NotificationType Type;
        public IconType Icon;
        /// <summary>
        /// When true, a repeat of the same Type restarts the timer of the notification already on
        /// screen instead of adding another instance.
        /// </summary>
        public bool IsSingleInstance;
        [SerializeField, TextArea]
        public string Message;
    }

    #region GLOBAL VARIABLES
    [Header("UI Elements")]
    [SerializeField]
    private TextMeshProUGUI _descText = null;
    [SerializeField]
    private TMP_InputField _keyInput = null;
    [SerializeField]
    private TextMeshProUGUI _buttonText = null;
    [SerializeField]
    private Button _button = null;
    [SerializeField]
    private LicenseNotificationUI _notificationUI = null;
    [SerializeField]
    private RectTransform _notificationContainer = null;

    [Header("Wording: Activation Descriptions"), TextArea]
    [SerializeField]
    private string _deactivatePro = "You already have Gemini Pro active on this system!\nWould you like to remove your current license?";
    [SerializeField, TextArea]
    private string _deactivateProError = "You have a Gemini Pro license on this system, but it is currently invalidated.\nIf this issue continues, please contact support.";
    [SerializeField, TextArea]
    private string _activatePro = "You have Gemini Core active on this system.\nActivate Pro to enjoy our enterprise features!";

    /// <summary>
    /// Looked up by Type, and the first match wins. A type with no entry yields null, which Update
    /// ignores, so nothing is shown for it.
    /// </summary>
    [Header("Wording: Activation Info Popups")]
    [SerializeField]
    private List<Notification> _notifications;
    /// <summary>
    /// Display duration handed to the next created instance. Every QueueNotification call
    /// overwrites it together with _queuedNotif.
    /// </summary>
    private float _queuedNotifTime = 5f;

    [SerializeField]
    private bool _forwardServiceNotifications;

    [HideInInspector]
    public List<LicenseNotificationUI> NotificationUIs = new();

    /// <summary>
    /// Holds only one pending notification. If two are queued before the next Update, only the
    /// later one is shown.
    /// </summary>
    private Notification _queuedNotif = null;

    /// <summary>
    /// _refreshUI defers RefreshUI and re-enabling input to Update. _checkLicenses keeps the
    /// periodic refresh polling running between a button press and a result.
    /// </summary>
    private bool _refreshUI = false;
    private bool _checkLicenses = false;

    private float _timeSinceDeactivationCheck = 0f;
    /// <summary>
    /// License state captured at the button press. It is null when no license existed then, or
    /// after Show reset it. OnLicenseUpdated compares each new state against it.
    /// </summary>
    private LicenseInfo.State? _initialActivationState = null;
    /// <summary>
    /// Static, so one lock is shared by every instance of this component.
    /// </summary>
    private static readonly Mutex _mut = new Mutex();

    private LeapDiagnosticAPI _diagAPI = null;
    #endregion


    #region UNITY FUNCTION(S)
    protected override void Awake()
    {
        base.Awake();

        _diagAPI = FindObjectOfType<LeapDiagnosticAPI>();
        _diagAPI.OnNotificationReceived += OnNotificationRecieved;

        Licensing.Instance.OnLicenseUpdated += OnLicenseUpdated;
    }

    public override void Show()
    {
        // Clearing the captured state before the refresh means a license update that arrives later
        // is judged as if no license existed at the press.
        _initialActivationState = null;
        RefreshUI();

        base.Show();
    }
    #endregion


    #region INPUT FIELD/UI FUNCTION(S)
    private void OnNotificationRecieved(string notification)
    {
        if (!_forwardServiceNotifications) return;

        _mut.WaitOne();
        // Service messages are dropped unless a button-triggered check is still in progress.
        if (!_checkLicenses)
        {
            _mut.ReleaseMutex();
            return;
        }
        _mut.ReleaseMutex();

        string id = "License error: ";
        // Only messages with this exact prefix are forwarded, with the prefix stripped; for
        // example "License error: bad key" becomes the message "bad key".
        if (notification.Length < id.Length || notification.Substring(0, id.Length) != id)
            return;

        _mut.WaitOne(100);
        Notification newNotif = new Notification() { Icon = Notification.IconType.ERROR, Type = Notification.NotificationType.SERVICE_NOTIFICATION, Message = notification.Substring(id.Length) };
        // A service error ends the polling and schedules a UI refresh, which also re-enables input
        // on the next Update.
        _checkLicenses = false;
        _refreshUI = true;
        _mut.ReleaseMutex();

        QueueNotification(newNotif);
    }

    private void OnLicenseUpdated(LicenseInfo? license)
    {
        // A license existed at the press and is now gone, so the removal is reported as
        // successful.
        if (_initialActivationState != null && license == null)
        {
            QueueNotification(Notification.NotificationType.DEACTIVATION_SUCCESS);

            _mut.WaitOne();
            _checkLicenses = false;
            _mut.ReleaseMutex();
        }
        // This method covers 2 cases
        // (1) The user is activating
        // (2) The user is deactivating
        // For overriding normal activation error messages, we need to account for 2 more cases
        // (3) The user already has a license on the system when they try to activate
        // (4) The user fails to deactivate ("should" never happen)
        else if (_initialActivationState != license?.LicenseState)
        {
            // Handle logic for errors: null license, not attempted to activate, unhandled error
            switch (license?.LicenseState)
            {
                // These states queue nothing and return before _checkLicenses is cleared and
                // _refreshUI is set, so polling continues.
                case LicenseInfo.State.HAVE_NOT_ATTEMPTED_TO_ACTIVATE:
                case LicenseInfo.State.UNHANDLED_STATE:
                    return;
                case LicenseInfo.State.ACTIVE:
                    // An active license that is not Gemini Pro is reported as an activation
                    // failure, and the license info is refreshed again with the flag set.
                    if (license.Value.IsGeminiPro)
                        QueueNotification(Notification.NotificationType.ACTIVATION_SUCCESS);
                    else
                    {
                        QueueNotification(Notification.NotificationType.ACTIVATION_FAILURE_NOT_GEMINI_PRO_LICENSE);
                        Licensing.Instance.RefreshLicenseInfo(true);
                    }

                    break;
                case LicenseInfo.State.EXPIRED:
                    QueueNotification(Notification.NotificationType.ACTIVATION_FAILURE_LICENSE_EXPIRED);
                    break;
                case LicenseInfo.State.CAMERA_NOT_CONNECTED:
                    // The wrong-camera message is queued only when the last gating check found
                    // both internet and a device present, so flags are exactly NONE. While flags
                    // are NOT_SET or report a missing device, nothing is queued here.
                    if (_gatingFlags == GatingType.NONE)
                        QueueNotification(Notification.NotificationType.ACTIVATION_FAILURE_WRONG_CAM);
                    break;
                default:
                    QueueNotification(Notification.NotificationType.ACTIVATION_FAILURE);
                    break;
            }

            _mut.WaitOne();
            _checkLicenses = false;
            _mut.ReleaseMutex();
        }

        // Reached for every outcome except the early return above, so the form is redrawn and
        // input re-enabled on the next Update.
        _refreshUI = true;
    }

    public void ProManagementButtonPress()
    {
        string licenseKey = _keyInput.text;

        // Only spaces are stripped before the empty test, so "   " counts as empty and no request
        // is sent.
        if (licenseKey.Replace(" ", "") == "")
        {
            QueueNotification(Notification.NotificationType.EMPTY_STRING_ENTERED);
            return;
        }

        // Input stays disabled until Update handles _refreshUI.
        EnableInput(false);

        // Null when no license exists. This captured state decides in OnLicenseUpdated whether the
        // result is read as an activation or a removal.
        _initialActivationState = Licensing.Instance.License?.LicenseState;
        _checkLicenses = true;

        // An existing license means the press removes it, using the key that RefreshUI placed in
        // the read-only field.
        if (Licensing.Instance.License != null)
        {
            QueueNotification(Notification.NotificationType.DEACTIVATION_IN_PROGRESS);

            _diagAPI.RemoveLicenseKey(licenseKey, (count) =>
            {
                // A count of zero from the removal callback is reported as an unexpected response.
                if (count == 0)
                    QueueNotification(Notification.NotificationType.REMOVE_KEY_WRONG_RESPONSE);
            });
        }
        else
        {
            QueueNotification(Notification.NotificationType.ACTIVATION_IN_PROGRESS);

            _diagAPI.AddLicenseKey(licenseKey, (string s) =>
            {
                // The add callback is expected to echo the submitted key; any other string is
                // reported as an unexpected response.
                if (s != licenseKey)
                    QueueNotification(Notification.NotificationType.ADD_KEY_WRONG_RESPONSE);
            });
        }
    }

    private void RefreshUI()
    {
        if (Licensing.Instance.License != null)
        {
            if (Licensing.Instance.License.Value.LicenseState == LicenseInfo.State.ACTIVE)
            {
                _descText.text = _deactivatePro;
                _buttonText.text = "Deactivate";
            }
            else
            {
                _descText.text = _deactivateProError;
                _buttonText.text = "Remove";
            }

            // Shows the installed key, so the same text is what a removal press submits.
            _keyInput.text = Licensing.Instance.License.Value.license_key;
        }
        else
        {
            _descText.text = _activatePro;
            _buttonText.text = "Activate";
            _keyInput.text = "";
        }

        // Pushes the text straight to the displayed text component as well as to the input field's
        // value.
        _keyInput.textComponent.SetText(_keyInput.text);
    }

    private void EnableInput(bool enable)
    {
        // The key field is editable only when no license exists. With a license, it only displays
        // the key that will be removed.
        _keyInput.interactable = enable && Licensing.Instance.License == null;
        _button.interactable = enable;
    }

    private void QueueNotification(Notification.NotificationType notificationType, float time = 5f)
    {
        QueueNotification(_notifications.FirstOrDefault(o => o.Type == notificationType), time);
    }

    private void QueueNotification(Notification notification, float time = 5f)
    {
        _mut.WaitOne();
        _queuedNotif = notification;
        _queuedNotifTime = time;
        _mut.ReleaseMutex();
    }

    private void Update()
    {
        if (_queuedNotif != null)
        {
            LicenseNotificationUI notif = null;
            // For single-instance types, an instance already registered with the same Type is
            // reused and its timer restarted instead of creating another.
            if (_queuedNotif.IsSingleInstance)
                notif = NotificationUIs.FirstOrDefault(o => o.NotificationType == _queuedNotif.Type);

            if (notif == null)
            {
                notif = Instantiate(_notificationUI, _notificationContainer.transform);
                notif.Show(_queuedNotif, _queuedNotifTime, this);
            }
            else
                notif.ResetTimeout();

            // Rebuilds the container layout at once, so the new or reset notification is
            // positioned this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_notificationContainer);
            _queuedNotif = null;
        }

        if (_checkLicenses)
        {
            _timeSinceDeactivationCheck += Time.deltaTime;
            // At 60 frames per second (about 0.0167 s per frame), a refresh fires every 13th
            // frame, when the total reaches about 0.217 s.
            if (_timeSinceDeactivationCheck > 0.2f)
            {
                _timeSinceDeactivationCheck = 0f;
                Licensing.Instance.RefreshLicenseInfo();
            }
        }

        if (_refreshUI)
        {
            RefreshUI();
            EnableInput(true);
            _refreshUI = false;
        }
    }
    #endregion
}
