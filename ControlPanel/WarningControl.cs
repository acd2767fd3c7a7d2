/*
 * Manages a panel of predefined warnings. In Awake each one becomes a hidden row made from a
 * prefab, with its text set and its icon and tint taken from the first matching WarningTypeImage.
 * ShowWarning activates every entry with the given ID, optionally for a time in seconds, and fades
 * the panel in. HideWarning deactivates them and fades the panel out once none is active.
 * FixedUpdate counts down timed warnings and hides them when their time runs out.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WarningControl : MonoBehaviour
{
    [System.Serializable]
    public enum WarningType { Warning, Information, Loading }
    
    [System.Serializable]
    public class WarningTypeImage
    {
        public WarningType warningType;
        public Sprite sprite;
        public Color color = Color.white;
    }


    [System.Serializable]
    public class Warning
    {
        public string warningID;
        public WarningType warningType;
        public string warningMessage;

        [HideInInspector]
        public bool active;

        [HideInInspector]
        public GameObject gameObject;

        [HideInInspector]
        public Image warningImage;

        [HideInInspector]
        public TextMeshProUGUI warningText;

        /// <summary>
        /// A value of zero or below means no timeout; FixedUpdate counts down only positive values.
        /// </summary>
        [HideInInspector]
        public float timeRemaining = -1f;
    }

    FadeUI _fader;

    [SerializeField]
    private List<WarningTypeImage> _warningTypeImages = new List<WarningTypeImage>();

    [SerializeField]
    List<Warning> _warnings = new List<Warning>();

    private void Awake() 
    {
        _fader = GetComponent<FadeUI>();

        for (int i = 0; i < _warnings.Count; i++)
        {
            GameObject warningObj = Instantiate(_warningPrefab, _warningLayout);
            _warnings[i].gameObject = warningObj;
            _warnings[i].warningText = warningObj.GetComponentInChildren<TextMeshProUGUI>();
            _warnings[i].warningText.text = _warnings[i].warningMessage;
            _warnings[i].gameObject.SetActive(false);
            // The prefab needs a child named Image that holds an Image component.
            _warnings[i].warningImage = warningObj.transform.Find("Image").GetComponent<Image>();
            SetImage(_warnings[i]);
        }
    }

    private void SetImage(Warning warning)
    {
        int index = _warningTypeImages.FindIndex(x => x.warningType == warning.warningType);
        // A type with no sprite entry keeps the prefab's own image.
        if (index == -1) { return; }

        warning.warningImage.sprite = _warningTypeImages[index].sprite;
        warning.warningImage.color = _warningTypeImages[index].color;
    }

    [SerializeField]
    GameObject _warningPrefab;

    [SerializeField]
    Transform _warningLayout;

    public void ShowWarning(string warningID)
    {
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        // Passing -1 shows the warning with no timeout.
        ShowWarning(warningID, -1f);
    }

    public void ShowWarning(string warningID, float time)
    {
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        for (int i = 0; i < _warnings.Count; i++)
        {
            if (_warnings[i].warningID == warningID)
            {
                _warnings[i].active = true;
                // Every entry sharing the ID gets the same time; for example, 3 hides it after
                // about 3 seconds of fixed steps.
                _warnings[i].timeRemaining = time;
                _warnings[i].gameObject.SetActive(true);
            }
        }

        if (_warnings.Any(x => x.active))
        {
            _fader.FadeIn(false);
        }
    }

    public void HideWarning(string warningID)
    {
        // With nothing active there is nothing to hide, so the fade-out is skipped as well.
        if (_warnings.Count(x => x.active) == 0) { return; }

        for (int i = 0; i < _warnings.Count; i++)
        {
            if (_warnings[i].warningID == warningID)
            {
                _warnings[i].active = false;
                _warnings[i].gameObject?.SetActive(false);
            }
        }

        if (_warnings.All(x => !x.active))
        {
            _fader?.FadeOut();
        }
    }

    private void FixedUpdate()
    {
        for (int i = 0; i < _warnings.Count; i++)
        {
            if (_warnings[i].active && _warnings[i].timeRemaining > 0)
            {
                _warnings[i].timeRemaining -= Time.fixedDeltaTime;
                // Example: with 0.5 left and a 0.02 step, about 25 fixed steps bring it to zero or
                // below, and then it is hidden.
                if (_warnings[i].timeRemaining <= 0)
                {
                    HideWarning(_warnings[i].warningID);
                }
            }
        }
    }
}
