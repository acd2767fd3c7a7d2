using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The component that acts as the top-level dashboard for the user regarding their
/// licensing status. It shows via text and color what license type they are in,
/// provides a button to open/activate the licensing UI if necessary, and displays specific
/// messages about various license states.
/// </summary>
public class LicenseStatusUI : MonoBehaviour
{
    #region GLOBAL VARIABLES
    [Header("UI Elements")]
    [SerializeField]
    private Image _licenseColourBand = null;
    [SerializeField]
    private TextMeshProUGUI _licenseText = null;
    [SerializeField]
    private TextMeshProUGUI _licenseDesc = null;
    [SerializeField]
    private FadeUI _manageButton = null;

    [Header("Colours")]
    [SerializeField]
    private Color _proColour = new Color(0.60784316f, 0.101960786f, 0.99607843f, 1f);
    [SerializeField]
    private Color _coreColour = new Color(0.09803922f, 0.827451f, 0.50980395f, 1f);
    [SerializeField]
    private Color _invalidColour = new Color(0.1f, 0f, 0f, 1f);

    [Header("Wording: Titles")]
    [SerializeField]
    private string _proTag = "PRO";
    [SerializeField]
    private string _coreTag = "CORE";

    [Header("Wording: Descriptions (high level)")]
    [SerializeField]
    private string _proDesc = "Licensed for professional use";
    [SerializeField]
    private string _coreDesc = "Licensed for personal use";

    [Header("Wording: Descriptions (errors)")]
    [SerializeField]
    private string _expiredDesc = "Your Pro license expired";
    [SerializeField]
    private string _noCamDesc = "Please connect a camera to activate Pro";
    [SerializeField]
    private string _invalidDesc = "An unexpected error occured while activating Pro";
    #endregion


    #region UNITY FUNCTION(S)
    private void Awake()
    {
        // Ensure the `Manage` button is off initially and updates when the config is
        // available, this is to fade it in on the first load, if necessary
        _manageButton.gameObject.SetActive(false);
        Licensing.Instance.OnLicenseUpdated += OnLicenseUpdated;
        OnLicenseUpdated(Licensing.Instance.License);
    }
    #endregion


    #region HELPER FUNCTION(S)
    private void OnLicenseUpdated(LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo? license)
    {
        // No matter what the state is, we must show the manage button now
        _manageButton.gameObject.SetActive(true);
        _manageButton.FadeIn();

        bool proActivated = false;

        // Handle the case of no license first, this would mean CORE is active on this system
        if (license == null)
        {
            _licenseColourBand.color = _coreColour;
            _licenseDesc.text = _coreDesc + ".";
        }
        else
        {
            string expiryDate = license.Value.ExpiryDate != null ? DateTime.Parse(license.Value.ExpiryDate, null, System.Globalization.DateTimeStyles.RoundtripKind).ToString("d") : null;
            bool expiryDateExists = expiryDate != null && expiryDate != "";

            switch (license.Value.LicenseState)
            {
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.HAVE_NOT_ATTEMPTED_TO_ACTIVATE:
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.UNHANDLED_STATE:
                    break;
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.ACTIVE:
                    proActivated = true;
                    _licenseColourBand.color = _proColour;
                    _licenseDesc.text = expiryDateExists ? $"Licensed until: {expiryDate}" : _proDesc;

                    // We should hide the manage button if there's no expiry date
                    // Since GeminiPro is design for Core, we would have to wait until the device is disconnected to be able to activate
                    // This is not the best experience for our Enterprise users, so we will disable the activate button
                    if (!expiryDateExists)
                        _manageButton.FadeOut();
                    break;
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.EXPIRED:
                    _licenseColourBand.color = _invalidColour;
                    _licenseDesc.text = expiryDateExists ? $"Expired on: {expiryDate}" : _expiredDesc;
                    break;
                case LeapDiagnosticAPI.CommandWithPayload.Payload.LicenseInfo.State.CAMERA_NOT_CONNECTED:
                    _licenseColourBand.color = _invalidColour;
                    _licenseDesc.text = _noCamDesc;
                    break;
                default:
                    _licenseColourBand.color = _invalidColour;
                    _licenseDesc.text = _invalidDesc;
                    break;
            }
        }

        // If no valid pro license is found, Core is active on the system (NOTE: Not the case for unknown pro lleense being applied)
        _licenseText.text = proActivated ? _proTag : _coreTag;
    }
    #endregion
}
