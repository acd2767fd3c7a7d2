/*
 * Derives one tracking-service status from the controller's service connection, plus pause and
 * device-streaming flags polled from the diagnostic API. A System.Timers.Timer refreshes those
 * flags every checkIntervalMs on a thread-pool thread. Update recomputes the status every frame on
 * the main thread and raises OnTrackingServiceStatusChange when it changes. Start needs a
 * LeapDiagnosticAPI and a LeapServiceProvider in the scene.
 */
using Leap;
using Leap.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * This class is used to observe and inform Unity of the server @ServiceStatus
 */
public class ServiceStatus : MonoBehaviour
{
    [Tooltip("Milliseconds between querying the leap diagnostic API")]
    public int checkIntervalMs = 2000;

    [Tooltip("The current Tracking Service Status")]
    private TrackingServiceStatus _serviceStatus;

    // Data
    System.Timers.Timer _checkTimer = new System.Timers.Timer();
    Controller _leapController;
    LeapDiagnosticAPI _leapAPI;
    bool _isTrackingPaused;
    bool _isTrackingStreaming;
    bool _isTrackingDevices;

    // Events
    public Action<TrackingServiceStatus> OnTrackingServiceStatusChange;

    // Statuses observed
    public enum TrackingServiceStatus // current tracking service status
    {
        STOPPED, // device is unplugged or tracking service is not running
        PAUSED, // the tracking service is polling for new data but not sending wide-area messages to all clients
        IDLE_NODEVICES, // no devices are connected/plugged-in
        IDLE_NOCLIENTS, // devices are connected/plugged-in but no tracking clients are running
        TRACKING // at least one device is streaming to at least one client
    };

    public TrackingServiceStatus Status { get { return _serviceStatus; } }

    /**
     * Initialize @_checkTimer and start it
     */
    void Start()
    {
        _leapAPI = FindObjectOfType<LeapDiagnosticAPI>();
        _leapController = FindObjectOfType<LeapServiceProvider>().GetLeapController();

        // Runs both checks once immediately, so the flags are filled before the first timer tick.
        CheckTrackingPaused(null, null);
        CheckTrackingStreaming(null, null);

        CheckServiceStatus();

        _checkTimer.Interval = checkIntervalMs;
        _checkTimer.Elapsed += CheckTrackingPaused;
        _checkTimer.Elapsed += CheckTrackingStreaming;
        _checkTimer.Start();
    }

    void Update()
    {
        CheckServiceStatus();
    }

    void OnDestroy()
    {
        _checkTimer.Dispose();
    }

    void CheckTrackingPaused(object sender, System.Timers.ElapsedEventArgs e)
    {
        _leapAPI.GetPause((bool val) =>
        {
            _isTrackingPaused = val;
        });
    }

    void CheckTrackingStreaming(object sender, System.Timers.ElapsedEventArgs e)
    {
        _leapAPI.GetDevices((List<LeapDiagnosticAPI.LeapDevice> val) =>
        {
            // Returns at the first streaming device, leaving both flags true.
            foreach (var device in val)
            {
                _isTrackingDevices = true;
                if (device.Streaming)
                {
                    _isTrackingStreaming = true;
                    return;
                }
            }
            _isTrackingDevices = val.Count > 0;
            _isTrackingStreaming = false;
        });
    }

    void CheckServiceStatus()
    {
        // With no controller, the status is STOPPED and the event is raised every frame, not only
        // on change.
        if (_leapController == null)
        {
            _serviceStatus = TrackingServiceStatus.STOPPED;
            OnTrackingServiceStatusChange?.Invoke(_serviceStatus);
            return;
        }

        TrackingServiceStatus workingStatus;
        // The checks run in priority order: a disconnected service beats pause, pause beats
        // streaming, and streaming beats the idle states. Example: connected, not paused, with a
        // device streaming, gives TRACKING.
        if (!_leapController.IsServiceConnected)
        {
            workingStatus = TrackingServiceStatus.STOPPED;
        }
        else if (_isTrackingPaused)
        {
            workingStatus = TrackingServiceStatus.PAUSED;
        }
        else if (_isTrackingStreaming)
        {
            workingStatus = TrackingServiceStatus.TRACKING;
        }
        else if (_isTrackingDevices)
        {
            workingStatus = TrackingServiceStatus.IDLE_NOCLIENTS;
        }
        else
        {
            workingStatus = TrackingServiceStatus.IDLE_NODEVICES;
        }

        // The event is raised only when the status changes, so listeners hear each transition
        // once.
        if (_serviceStatus != workingStatus)
        {
            _serviceStatus = workingStatus;
            OnTrackingServiceStatusChange?.Invoke(_serviceStatus);
        }
    }
}
