/*
 * Button handler that fades the assigned panel in.
 */
using UnityEngine;

public class ControlPanelToggleButton : MonoBehaviour
{
    [SerializeField]
    private FadeUI _fader;

    public void ToggleUI()
    {
        _fader.FadeIn(false);
    }
}
