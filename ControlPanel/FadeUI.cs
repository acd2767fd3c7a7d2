/*
 * Fades its object's CanvasGroup in or out over a short time. IsVisible is the state last asked
 * for, set at the call; FadeComplete is raised with it when the fade ends. FadeIn activates an
 * inactive object first, and FadeOut leaves the object active.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class FadeUI : MonoBehaviour
{
    [SerializeField]
    private float _fadeTime = 0.2f;

    private bool? _visible;
    private Coroutine _fade;

    public bool IsVisible => _visible ?? GetComponent<CanvasGroup>().alpha > 0f;

    public Action<bool> FadeComplete;

    /// <summary>
    /// With fromStart the fade begins at full transparency; without it, it goes on from the
    /// current opacity, so calling it again on a shown panel changes nothing.
    /// </summary>
    public void FadeIn(bool fromStart = true)
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
        if (fromStart)
        {
            GetComponent<CanvasGroup>().alpha = 0f;
        }
        Fade(true);
    }

    public void FadeOut()
    {
        Fade(false);
    }

    private void Fade(bool visible)
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        float target = visible ? 1f : 0f;
        if (_visible == visible && (_fade != null || group.alpha == target))
        {
            return;
        }

        _visible = visible;
        if (_fade != null)
        {
            StopCoroutine(_fade);
        }

        if (gameObject.activeInHierarchy)
        {
            _fade = StartCoroutine(FadeTo(group, target));
        }
        else
        {
            _fade = null;
            group.alpha = target;
            FadeComplete?.Invoke(visible);
        }
    }

    /// <summary>
    /// Deactivation stops the running fade, so the next call starts a new one.
    /// </summary>
    private void OnDisable()
    {
        _fade = null;
    }

    private IEnumerator FadeTo(CanvasGroup group, float target)
    {
        while (group.alpha != target)
        {
            yield return null;
            group.alpha = Mathf.Clamp01(group.alpha + (target > group.alpha ? 1f : -1f) * Time.deltaTime / _fadeTime);
        }
        _fade = null;
        FadeComplete?.Invoke(target == 1f);
    }
}
