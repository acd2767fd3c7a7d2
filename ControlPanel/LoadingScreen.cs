/*
 * Fades a canvas group in while anything is loading and out when nothing is. A tracking mode
 * change adds the TrackingModeControl to the loading list, and completion removes it. A single
 * coroutine moves the opacity toward the target, and new changes retarget it mid-fade.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    [SerializeField]
    private float _transitionTime = 0.1f;

    /// <summary>
    /// This is a list, not a set. Each change adds an entry and each completion removes one, so the
    /// screen stays up until every change has completed.
    /// </summary>
    private List<MonoBehaviour> _itemsLoading = new List<MonoBehaviour>();

    private bool _running = false;
    private float _targetOpacity = 0.0f;
    private float _currentOpacity = 0.0f;
    private CanvasGroup _canvasGroup;
    private TrackingModeControl _trackingModeControl;

    private void Awake()
    {
        _canvasGroup = GetComponentInChildren<CanvasGroup>();
        _trackingModeControl = FindObjectOfType<TrackingModeControl>();
        _trackingModeControl.OnTrackingModeChanged += TrackingChange;
        _trackingModeControl.OnTrackingModeComplete += TrackingComplete;
    }

    private void ToggleLoadingScreen()
    {
        if (_itemsLoading.Count > 0)
            _targetOpacity = 1.0f;
        else
            _targetOpacity = 0.0f;

        // A running fade rereads _targetOpacity every frame, so a new coroutine is started only
        // when none is running.
        if (!_running && _currentOpacity != _targetOpacity)
            StartCoroutine(FadeGroups());
    }

    private void TrackingChange(TrackingModeControl.TrackingMode mode)
    {
        _itemsLoading.Add(_trackingModeControl);
        ToggleLoadingScreen();
    }

    private void TrackingComplete(TrackingModeControl.TrackingMode mode)
    {
        _itemsLoading.Remove(_trackingModeControl);
        ToggleLoadingScreen();
    }

    private IEnumerator FadeGroups()
    {
        _running = true;
        while (_currentOpacity != _targetOpacity)
        {
            // Each frame moves the opacity by deltaTime over _transitionTime. For example, at 0.1
            // s and 60 fps each step is about 0.17, so a full fade takes about six frames.
            _currentOpacity += _targetOpacity == 1 ? Time.deltaTime / _transitionTime : -(Time.deltaTime / _transitionTime);
            // Clamping lands exactly on 0 or 1, which lets the loop's equality test end.
            _currentOpacity = Mathf.Clamp01(_currentOpacity);
            _canvasGroup.alpha = Mathf.Lerp(0, 1, _currentOpacity);
            yield return null;
        }
        _running = false;
    }
}
