/*
 * Button that shows or hides a panel through FadeUI and swaps its label between the show and hide
 * texts. It stays disabled until the fader reports the fade is complete.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsToggleBtn : MonoBehaviour
{
    [SerializeField]
    private FadeUI _fader;

    [SerializeField]
    private string _showText = "Show Info";
    [SerializeField]
    private string _hideText = "Hide Info";
    [SerializeField]
    private TextMeshProUGUI _text;
    [SerializeField]
    private Button _btn;

    private void Start()
    {
        _fader.FadeComplete += OnFadeComplete;
    }

    private void OnFadeComplete(bool visible)
    {
        _btn.interactable = true;
    }

    public void ToggleUI()
    {
        if (_fader.IsVisible)
        {
            _fader.FadeOut();
            // The label names the next action, so after hiding, the button offers to show.
            _text.text = _showText;
        }
        else
        {
            _fader.FadeIn(false);
            _text.text = _hideText;
        }

        _btn.interactable = false;
    }
}
