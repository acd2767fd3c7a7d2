/*
 * Fills and fades in a help panel from inspector-set messages looked up by ID. ShowHelpMsg sets
 * the header and body and shows the link button only for a non-empty link, which it routes through
 * ControlPanelOpenURL. It then rebuilds the layout of every child RectTransform collected in
 * Awake. CloseHelp fades out and hides and unhooks the link button.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Ultraleap.UI;

public class HelpControl : MonoBehaviour
{
    [System.Serializable]
    class HelpMessage
    {
        public string ID;
        public string title;
        [TextArea(minLines: 3, maxLines: 10)]
        public string message;
        public string link;
    }

    [SerializeField]
    List<HelpMessage> _helpMessages = new List<HelpMessage>();

    [SerializeField]
    TextMeshProUGUI _helpHeader, _helpBodyText;

    [SerializeField]
    FadeUI _fader;

    [SerializeField]
    MultiImageButton _linkButton;
    ControlPanelOpenURL _controlPanelOpenURL;

    private List<RectTransform> _rects;

    private void Awake()
    {
        _rects = gameObject.GetComponentsInChildren<RectTransform>(true).ToList();
        _controlPanelOpenURL = FindObjectOfType<ControlPanelOpenURL>();
    }

    public void ShowHelpMsg(string id)
    {
        // FirstOrDefault takes the first entry with a matching ID, so a duplicate ID further down
        // the list is never shown.
        HelpMessage msg = _helpMessages.FirstOrDefault(o => o.ID == id);
        if (msg == null) 
        {
            Debug.LogWarning("Unknown help ID: " + id);
            return;
        }

        _helpHeader.text = "Help - " + msg.title;
        _helpBodyText.text = msg.message;

        // The previous message's link goes, so a click opens only this message's link.
        _linkButton.onClick.RemoveAllListeners();
        _linkButton.gameObject.SetActive(msg.link != "");
        if (msg.link != "")
        {
            _linkButton.onClick.AddListener(() =>
            {
                _controlPanelOpenURL.OpenURL(msg.link);
            });
        }

        _fader.FadeIn(false);
        // Rebuilding each rect right away lets the panel fit the new text in this frame.
        foreach (RectTransform rect in _rects)
        {
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }

    public void CloseHelp()
    {
        _fader.FadeOut();
        _linkButton.gameObject.SetActive(false);
        _linkButton.onClick.RemoveAllListeners();
    }
}
