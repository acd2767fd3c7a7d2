/*
 * A toggle drawn as a slide: its handle sits to the right when on and to the left when off.
 * OnValueChanged moves the handle to a value, at once or by sliding over a short time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ultraleap.UI
{
    public class SlideToggle : Toggle
    {
        [SerializeField]
        private RectTransform _handle;

        [SerializeField]
        private float _slideDistance = 10f;

        private float _targetX;

        private void Start()
        {
            onValueChanged.AddListener(value => OnValueChanged(value, false));
            OnValueChanged(isOn, true);
        }

        public void OnValueChanged(bool value, bool instant)
        {
            _targetX = value ? _slideDistance : -_slideDistance;
            if (instant && _handle != null)
            {
                _handle.localPosition = new Vector3(_targetX, 0f, 0f);
            }
        }

        private void Update()
        {
            if (_handle != null)
            {
                _handle.localPosition = new Vector3(Mathf.Lerp(_handle.localPosition.x, _targetX, Mathf.Clamp01(Time.deltaTime * 15f)), 0f, 0f);
            }
        }
    }
}
