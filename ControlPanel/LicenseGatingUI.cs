using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The base component for the gating half of the Licensing UI. It acts as a lightweight
/// component that simply takes in flags, and based off of set logic in the inspector,
/// displays warnings/notifications to the user.
/// </summary>
public class LicenseGatingUI : BaseLicenseManagementUI
{
    [System.Serializable]
    public class GatingContent
    {
        public GatingType Type;
        [Space]
        [TextArea]
        public string WarningText;
        public Sprite Icon;
    }

    #region GLOBAL VARIABLES
    [SerializeField]
    private List<GatingContent> _content;

    [Header("UI Elements")]
    [SerializeField]
    private Image _icon = null;
    [SerializeField]
    private TextMeshProUGUI _text = null;
    #endregion


    #region PUBLIC FUNCTION(S)
    public override void SetFlags(GatingType flags)
    {
        base.SetFlags(flags);

        // We want to always update notifications based off the flags
        _text.text = "";
        for (int i = 0; i < _content.Count; ++i)
        {
            if (flags.HasFlag(_content[i].Type))
            {
                _text.text = _content[i].WarningText;
                _icon.sprite = _content[i].Icon;
            }
        }

        // This covers the case where there are flags set, but no notification was found
        if (_text.text == "" && Visible)
        {
            Hide();
            return;
        }

        // This covers the case where there are flags set, a notifiation was found, but the UI isn't visible
        // NOTE: Any case where neither are met leads to it staying hidden, no need to cover it
        if (_text.text != "" && !Visible)
            Show();
    }
    #endregion
}
