using System;
using UnityEngine;

/// <summary>
/// The base class for all Licensing UI component types. It defines a set of useful
/// enums for managing licenses, a set of callbacks for when the UI shows/hides.
/// Finally, it also provides useful tageting flags (ex. NOT_SET) that are inherited
/// by all child components. We must make sure that once a component
/// sets initial targeting flags, they don't change even if they are null/the same.
/// </summary>
public class BaseLicenseManagementUI : MonoBehaviour
{
    [Flags]
    public enum GatingType
    {
        NONE = 0,
        INTERNET = 1,
        DEVICE = 2,
        NOT_SET = 4
    }


    #region GLOBAL VARIABLES
    public Action OnHide = null;
    public Action OnShow = null;

    private FadeUI _fader;

    // We must make sure that once a component sets initial
    // targeting flags, they don't change even if they are null/the same
    // We set them by default to "NOT_SET" to help the various checks between
    // the manager layers
    protected GatingType _gatingFlags = GatingType.NOT_SET;

    public bool Visible { get { return _fader.IsVisible; } }
    #endregion


    #region UNITY FUNCTION(S)
    protected virtual void Awake()
    {
        _fader = GetComponent<FadeUI>();
    }
    #endregion


    #region PUBLIC FUNCTION(S)
    public virtual void Show()
    {
        if (_fader.IsVisible) return;

        _fader.FadeIn();
        OnShow?.Invoke();
    }

    public virtual void Hide()
    {
        if (!_fader.IsVisible) return;

        _fader.FadeOut();
        OnHide?.Invoke();
    }
    #endregion

    public virtual void SetFlags(GatingType flags)
    {
        _gatingFlags = flags;
    }
}
