/*
 * Shows the EULA prompt when the service reports the EULA as not enabled, and reloads the active
 * scene when the static ShouldReloadScene flag is set. CheckEulaStatus runs on each API connection
 * change, and its callback sets _shouldShow and resets _hasShown under the static Mutex. Update
 * then fades the prompt in once for that connection.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EULAPrompt : MonoBehaviour
{
    FadeUI _fader;
    LeapDiagnosticAPI _leapAPI;
    public static System.Threading.Mutex Mutex = new System.Threading.Mutex();

    bool _shouldShow = false;
    bool _hasShown = false;
    bool _reloading = false;

    public static bool ShouldReloadScene = false;

    Leap.Unity.LeapServiceProvider _leapServiceProvider;

    void Start()
    {
        _fader = gameObject.GetComponent<FadeUI>();
        _leapAPI = FindObjectOfType<LeapDiagnosticAPI>();
        _leapAPI.OnApiConnectionChange += CheckEulaStatus;
        _leapServiceProvider = FindObjectOfType<Leap.Unity.LeapServiceProvider>(true);
    }

    void CheckEulaStatus(bool isConnectedToApi)
    {
        if (!isConnectedToApi) { return; }

        _leapAPI.GetEulaStatus((isEnabled) => {
            Mutex.WaitOne();
            _shouldShow = !isEnabled;
            _hasShown = false;
            Mutex.ReleaseMutex();
        });
    }

    void Update()
    {
        if (!_reloading && ShouldReloadScene)
        {
            // The flag is cleared before the coroutine starts, so a later frame does not start a
            // second reload; _reloading then makes Update skip its other branches.
            ShouldReloadScene = false;
            StartCoroutine(ReloadCoroutine());
            return;
        }

        if (_reloading) { return; }

        if (_shouldShow && _hasShown == false)
        {
            _fader.FadeIn(false);
            _hasShown = true;
        }
    }

    private IEnumerator ReloadCoroutine() {
        _reloading = true;
        // Unsubscribing first stops a connection event from starting another EULA check while the
        // scene is being replaced.
        _leapAPI.OnApiConnectionChange -= CheckEulaStatus;
        Destroy(_leapServiceProvider.gameObject);
        // Destroy takes effect at the end of the frame, so two yields let the provider's removal
        // finish before the scene loads again.
        yield return null;
        yield return null;
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
