/*
 * Shows or hides the licensing panels according to whether the tracking service reports licensing
 * support, and keeps the current license from the diagnostic API. The connection and license
 * callbacks only set flags and fields, guarded by a mutex. Update then applies them on Unity's
 * main thread: it toggles the panels, rebuilds layouts, raises OnLicenseUpdated, and re-queries
 * the license every 0.2 s while it is still pending. When the service holds several licenses, all
 * keys are removed and the query repeats until none remain.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake fetches the PingTest from this object, and this attribute guarantees it exists.
/// </summary>
[RequireComponent(typeof(PingTest))]
public class Licensing : MonoSingleton<Licensing>
{
    [Tooltip("Primary licensing UI to show/hide - will force rebuild layout of itself and parent.")]
    [SerializeField]
    GameObject _licensingUI;
    [Tooltip("Additional optional licensing UI, does not rebuild layout.")]
    [SerializeField]
    GameObject _licensingUI2;
    LeapDiagnosticAPI _diagAPI;
    PingTest _ping;
    /// <summary>
    /// Stays null until ProcessLicenseInfo records a license. Only that method writes it.
    /// </summary>
    private LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo? _license;
    /// <summary>
    /// Raised only from Update, so handlers run on the main thread and only while the panel is
    /// meant to be shown.
    /// </summary>
    public Action<LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo?> OnLicenseUpdated;
    public PingTest Ping { get => _ping; }
    public LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo? License { get => _license; }

    [System.Serializable]
    public class Config
    {
        public bool enabled = true;
        public string pingAddress = "8.8.8.8";

        /// <summary>
        /// Reads LicensingConfig.json from StreamingAssets. When the file is absent, the defaults
        /// are returned, so licensing stays enabled.
        /// </summary>
        public static Config Load()
        {
            var path = Application.streamingAssetsPath + "/LicensingConfig.json";
            if (System.IO.File.Exists(path))
            {
                return JsonUtility.FromJson<Config>(System.IO.File.ReadAllText(path));
            }
            return new Config();
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _ping = GetComponent<PingTest>();
        _diagAPI = FindObjectOfType<LeapDiagnosticAPI>();

        HideUI();

        // The primary UI must be assigned and have a parent, or these lines throw. Both rects are
        // rebuilt whenever the panel is toggled.
        _rect.Add(_licensingUI.GetComponent<RectTransform>());
        _rect.Add(_licensingUI.transform.parent.GetComponent<RectTransform>());

        // Setting enabled to false here stops OnEnable from running, so no diagnostic API events
        // are subscribed.
        enabled = Config.Load().enabled;
    }

    void HideUI()
    {
        _licensingUI.SetActive(false);
        if (_licensingUI2)
        {
            _licensingUI2.SetActive(false);
        }
    }

    void OnEnable()
    {
        HideUI();
        _diagAPI.OnApiConnectionChange += OnDiagApiConnection;
        _diagAPI.OnActivationInfoReceived += OnActivationInfoReceived;
        // Calling the handler with the current state covers a connection that was made before this
        // component was enabled.
        OnDiagApiConnection(_diagAPI.Connected);
    }

    void OnDisable()
    {
        HideUI();
        _diagAPI.OnApiConnectionChange -= OnDiagApiConnection;
        _diagAPI.OnActivationInfoReceived -= OnActivationInfoReceived;
    }

    void OnDiagApiConnection(bool connected)
    {
        _mut.WaitOne();
        // The panel stays hidden until the capability reply arrives, and stays hidden after a
        // disconnect.
        _licensingUIShouldBeActive = false;
        _mut.ReleaseMutex();

        if (connected)
        {
            _diagAPI.SubscribeActivationInfo();
            // Clearing the stored license before re-querying makes any license reported after
            // reconnecting count as a change.
            ProcessLicenseInfo(null);
            RefreshLicenseInfo();

            _diagAPI.GetSystemLicenseCapability((val) =>
            {
                _mut.WaitOne();
                _licensingUIShouldBeActive = val;
                _mut.ReleaseMutex();
            });
        }
    }

    public void RefreshLicenseInfo(bool forceDelete = false)
    {
        if (forceDelete)
        {
            ProcessLicenseInfo(null);
        }
        _diagAPI.GetLicenseInfo((val) =>
        {
            // The single | evaluates both sides. This branch runs when there is more than one
            // license or on a forced pass. Example: with two licenses, both keys are removed. Each
            // successful removal re-runs this method with forceDelete true, which clears the
            // stored license and keeps removing keys until the service reports none. At that point
            // null is recorded.
            if (val.Count > 1 | forceDelete)
            {
                if (forceDelete && val.Count == 0)
                {
                    ProcessLicenseInfo(null);
                    return;
                }
                for (int i = 0; i < val.Count; i++)
                {
                    _diagAPI.RemoveLicenseKey(val[i].license_key, (count) =>
                    {
                        // A nonzero count from RemoveLicenseKey triggers another forced pass. Zero
                        // sets _unrecoverableError instead.
                        if (count != 0)
                        {
                            RefreshLicenseInfo(forceDelete: true);
                        }
                        else
                        {
                            _mut.WaitOne();
                            _unrecoverableError = true;
                            _mut.ReleaseMutex();
                        }
                    });
                }
            }
            else if (val.Count == 0)
            {
                ProcessLicenseInfo(null);
            }
            else
            {
                // When exactly one license exists, it becomes the current license.
                ProcessLicenseInfo(val[0]);
            }
        });
    }

    void OnActivationInfoReceived(LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo value)
    {
        ProcessLicenseInfo(value);
    }

    void ProcessLicenseInfo(LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo? license)
    {
        var oldLicense = _license;
        var newLicense = license;

        // Equal values return early, so OnLicenseUpdated is not raised again for the same license.
        if (oldLicense == newLicense)
        {
            return;
        }

        _mut.WaitOne(100);
        _license = license;
        _fireLicenseEvent = true;
        _mut.ReleaseMutex();
    }

    /// <summary>
    /// Starts true so the first Update that passes the visibility check raises OnLicenseUpdated,
    /// even with a null license.
    /// </summary>
    bool _fireLicenseEvent = true;
    List<RectTransform> _rect = new List<RectTransform>();

    void Update()
    {
        // The panel is toggled only when the flag disagrees with its actual hierarchy state, so
        // layouts are rebuilt once per change rather than every frame.
        if (_licensingUIShouldBeActive && _licensingUI.activeInHierarchy == false)
        {
            _licensingUI.SetActive(true);
            if (_licensingUI2)
            {
                _licensingUI2.SetActive(true);
            }
            // Rebuilding the panel and its parent immediately makes the surrounding layout reflow
            // in this same frame.
            for (int i = 0; i < _rect.Count; i++)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rect[i]);
            }
            Canvas.ForceUpdateCanvases();
        }
        else if (_licensingUIShouldBeActive == false && _licensingUI.activeInHierarchy == true)
        {
            _licensingUI.SetActive(false);

            if (_licensingUI2)
            {
                _licensingUI2.SetActive(false);
            }

            for (int i = 0; i < _rect.Count; i++)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(_rect[i]);
            }

            Canvas.ForceUpdateCanvases();

        }

        // While the panel is hidden, no event fires and no polling happens. A pending
        // _fireLicenseEvent waits until the panel shows.
        if (!_licensingUIShouldBeActive)
        {
            return;
        }

        if (_unrecoverableError)
        {
            _unrecoverableError = false;
        }

        if (_fireLicenseEvent)
        {
            _fireLicenseEvent = false;
            OnLicenseUpdated?.Invoke(_license);
        }

        if (_license != null)
        {
            switch (_license.Value.LicenseState)
            {
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.PENDING:
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.ACTIVATING:
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.UNHANDLED_STATE:
                    // Accumulates frame time. At 60 fps, about twelve frames reach 0.2 s, after
                    // which the counter resets and the license is re-queried.
                    _timeSinceRefresh += Time.deltaTime;
                    if (_timeSinceRefresh >= 0.2f)
                    {
                        _timeSinceRefresh = 0.0f;
                        RefreshLicenseInfo();
                    }
                    break;
            }
        }
    }

    bool _unrecoverableError;
    float _timeSinceRefresh = 0f;
    bool _licensingUIShouldBeActive;

    /// <summary>
    /// Static, so it is shared by every Licensing instance. It serializes the writes made from the
    /// diagnostic API callbacks.
    /// </summary>
    static Mutex _mut = new Mutex();
}
