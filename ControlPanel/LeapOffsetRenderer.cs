/*
 * Shifts and rotates tracked hand frames to match the active device's lens position, and renders a
 * camera into a screen-sized texture shown on a UI image. Awake subscribes to the visualizer, the
 * tracking-mode control and the legacy toggle. The toggle and tracking-mode callbacks only record
 * state. Update re-applies the rotation when the recorded head-mounted or legacy flag differs from
 * its last seen value. ProcessFrame then transforms each frame by this object's local position and
 * world rotation.
 */
using Leap;
using Leap.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LeapOffsetRenderer : PostProcessProvider
{
	[SerializeField] private Camera _camera;
	[SerializeField] private RawImage _rawImg;
	[SerializeField] private Chirality _chirality;
	private LegacyToggleControl _legacyToggleControl;
	private bool _oldLegacyValue = false;
	private bool _currentLegacyValue = false;
	private bool _oldHmdMode = false;
	private bool _hmdMode = false;
	private Visualizer _visualizer;
	private TrackingModeControl _trackingModeControl;
	private RenderTexture _cameraRT;


	private Vector2 _resolution = new Vector2(0, 0);
	/// <summary>
	/// True only when the active device type matches one specific controller string, the legacy
	/// toggle is on and head-mounted mode is active.
	/// </summary>
	public bool IsLegacyRotated => _visualizer.ActiveDevice.DeviceType == "Leap Motion Controller 2" && _currentLegacyValue && _hmdMode;

	private void Awake()
	{
		_visualizer = FindObjectOfType<Visualizer>();
		if (_visualizer != null)
		{
			_visualizer.OnDeviceOffsetChanged += UpdateOffsets;
			_visualizer.OnActiveDeviceChangeComplete += x => UpdateRotation();
		}
		_trackingModeControl = FindObjectOfType<TrackingModeControl>();
		if(_trackingModeControl != null)
		{
			_trackingModeControl.OnTrackingModeComplete += UpdateTrackingMode;
		}
		_legacyToggleControl = FindObjectOfType<LegacyToggleControl>(true);
		if (_legacyToggleControl != null)
		{
			_legacyToggleControl.LegacyToggleChanged += UpdateLegacyToggle;
		}
	}

	private void Start()
	{
		UpdateRotation();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		UpdateRotation();
	}

	private void OnDestroy()
	{
		if (_visualizer != null)
		{
			_visualizer.OnDeviceOffsetChanged -= UpdateOffsets;
		}
		_cameraRT?.DiscardContents();
		_cameraRT?.Release();
	}

    private void UpdateOffsets(float distance)
	{
		UpdateRotation();
		// The right hand is offset by +distance on x and the left by -distance; for example, a
		// distance of 0.02 gives x = 0.02 or x = -0.02.
		transform.localPosition = new Vector3(_chirality == Chirality.Right ? distance : -distance, 0f, 0f);
	}

	private void UpdateRotation()
    {
		// Pitch is -75 degrees in the legacy rotated case and -90 otherwise, always with a 180
		// degree yaw.
		transform.localRotation = Quaternion.Euler(IsLegacyRotated ? -75 : -90, -180f, 0f);
	}

	private void UpdateLegacyToggle(bool value)
	{
		_currentLegacyValue = value;
	}

    private void UpdateTrackingMode(TrackingModeControl.TrackingMode trackingMode)
	{
		_hmdMode = trackingMode == TrackingModeControl.TrackingMode.HeadMounted;
	}

    private void Update()
    {
		if (_oldHmdMode != _hmdMode)
        {
			UpdateRotation();
			_oldHmdMode = _hmdMode;
		}

		if (_oldLegacyValue != _currentLegacyValue)
        {
			UpdateRotation();
			_oldLegacyValue = _currentLegacyValue;
		}

		// Rebuilds the render texture whenever the screen size differs from the size it was last
		// built for; because _resolution starts at 0x0, the first Update builds it.
		if (_resolution.x != Screen.width || _resolution.y != Screen.height)
		{
			RegenRenderTexture();
		}
	}

	private void RegenRenderTexture()
    {
		_cameraRT?.DiscardContents();
		_cameraRT?.Release();
		if (_cameraRT != null) Destroy(_cameraRT);

		_cameraRT = new RenderTexture(Screen.width, Screen.height, 24);
		_camera.targetTexture = _cameraRT;
		_rawImg.texture = _cameraRT;

		_resolution.x = Screen.width;
		_resolution.y = Screen.height;
	}

	public override void ProcessFrame(ref Frame inputFrame)
	{
		Hands.Transform(inputFrame, transform.localPosition, transform.rotation);
	}
}
