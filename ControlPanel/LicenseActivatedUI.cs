using System.Collections;
using UnityEngine;

/// <summary>
/// The base component that shows a short message that lets users know their license
/// was activated, after which it hides itself.
/// </summary>
public class LicenseActivatedUI : BaseLicenseManagementUI
{
    [SerializeField, Range(0f, 10f)]
    private float _timeToShow = 2.5f;

    public override void Show()
    {
        base.Show();
        StartCoroutine(ShowCoroutine());
    }

    private IEnumerator ShowCoroutine()
    {
        yield return new WaitForSeconds(_timeToShow);
        Hide();
    }
}
