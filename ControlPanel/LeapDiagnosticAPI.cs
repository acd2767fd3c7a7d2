using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using WebSocketSharp;

/// <summary>
/// Provides API commands for additional interaction with the Leap Motion Service that do not
/// relate to hand/skeleton/gesture tracking.
/// </summary>
public class LeapDiagnosticAPI : MonoBehaviour
{
	#region Member Variables
	bool _connected = false;
	public bool Connected
	{
		get { return _connected; }
	}

	public System.Action<bool> OnApiConnectionChange;

	TrackingServiceConfig _config;
	WebSocket _client;
	private static Mutex _mut = new Mutex();
	Dictionary<int, Dictionary<CommandMethod, List<System.Action<System.Object>>>> _commandQueueWithID = new Dictionary<int, Dictionary<CommandMethod, List<System.Action<System.Object>>>>();
	Dictionary<CommandMethod, List<System.Action<System.Object>>> _commandQueue = new Dictionary<CommandMethod, List<System.Action<System.Object>>>();
	List<System.Object> _queuedCommands = new List<System.Object>();
	#endregion

	#region Command Stuctures

	public enum CameraOrientation
    {
		normal,
		inverted
    }

	public enum CommandMethod
    {
		GetCameraOrientation,
		SetCameraOrientation,
		GetAnalyticsEnabled,
		SetAnalyticsEnabled,
		GetEulaStatus,
		SetEulaStatus,
		GetAllowImages,
		SetAllowImages,
		GetDevices,
		GetDeviceInfo,
		GetServerInfo,
		GetPause,
		SetPause,
		GetTiltHMDMountCorrection,
		SetTiltHMDMountCorrection,
		GetSystemLicenseCapability,
		GetLicenseInfo,
		AddLicenseKey,
		RemoveLicenseKey,
		SubscribeActivationInfo,
		ActivationInfo
	}

	[Serializable]
	public class CommandWithPayload
	{
		[Serializable]
		public struct Payload
        {
			[Serializable]
			public struct LicenseInfo
            {
				[Serializable]
				public struct ActivationInfo
				{
					public string state;
					public string issue_date;
					public string license_error_description;
					public string license_expiry_date;
					public string camera_serial;
					public string headset_serial;
					public string headset_model;
					public string gemini_version;
					public string host_os;
				}

				public enum State {
                    ACTIVE,
                    FAILED,
                    EXPIRED,
                    UNKNOWN,
					CAMERA_NOT_CONNECTED,
					HAVE_NOT_ATTEMPTED_TO_ACTIVATE,
					PENDING,
					ACTIVATING,
					UNHANDLED_STATE
                }

				public string license_key;
				public string license_type;
				public string license_state;
				public List<string> license_feature_flags;
				public List<ActivationInfo> activations;

				public bool IsGeminiPro { get { return license_type == "Gemini Pro" || license_feature_flags.Contains("GeminiPro") || license_feature_flags.Contains("Gemini Pro"); } }
				public bool CanExpire { get { return activations.Count > 0 && activations[0].license_expiry_date != null && activations[0].license_expiry_date != ""; } }
				public string ExpiryDate { 
					get {
						if (CanExpire)
						{
							return activations[0].license_expiry_date;
						}
						else
                        {
							return null;
						} 
					}
				}

				public State LicenseState {
					get {
						switch (license_state)
						{
							case "Active": return State.ACTIVE;
							case "Expired": return State.EXPIRED;
							case "Failed": return State.FAILED;
							case "Unknown": return State.UNKNOWN;
							case "Camera Not Connected": return State.CAMERA_NOT_CONNECTED;
							case "Have Not Attempted To Activate": return State.HAVE_NOT_ATTEMPTED_TO_ACTIVATE;
							default: return State.UNHANDLED_STATE;
						}
                    }
                }

                public static bool operator ==(LicenseInfo obj1, LicenseInfo obj2)
                {
	                return obj1.Equals(obj2);
                }

                public static bool operator !=(LicenseInfo obj1, LicenseInfo obj2)
                {
	                return !(obj1 == obj2);
                }

                public override bool Equals(object obj)
                {
	                if (obj is LicenseInfo info)
	                {
		                return license_key == info.license_key &&
		                       license_type == info.license_type &&
		                       license_state == info.license_state &&
		                       EqualityComparer<List<string>>.Default.Equals(license_feature_flags, info.license_feature_flags) &&
		                       EqualityComparer<List<ActivationInfo>>.Default.Equals(activations, info.activations) &&
		                       IsGeminiPro == info.IsGeminiPro &&
		                       CanExpire == info.CanExpire &&
		                       ExpiryDate == info.ExpiryDate &&
		                       LicenseState == info.LicenseState;
	                }

	                return false;
                }

                public override int GetHashCode()
                {
	                var hashCode = 1821681900;
	                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(license_key);
	                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(license_type);
	                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(license_state);
	                hashCode = hashCode * -1521134295 + EqualityComparer<List<string>>.Default.GetHashCode(license_feature_flags);
	                hashCode = hashCode * -1521134295 + EqualityComparer<List<ActivationInfo>>.Default.GetHashCode(activations);
	                hashCode = hashCode * -1521134295 + IsGeminiPro.GetHashCode();
	                hashCode = hashCode * -1521134295 + CanExpire.GetHashCode();
	                hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ExpiryDate);
	                hashCode = hashCode * -1521134295 + LicenseState.GetHashCode();
	                return hashCode;
                }
            }

			public int device_id;

			// Camera orientation
			public string camera_orientation;

			// Device may be undefined
			public string device_hardware;
			public string device_serial;
			public string device_firmware;
			public int device_usb_speed;

			// Other stuff
			public string server_version;

			public bool system_supported;
			public bool eula_accepted;
			public bool tilt_correction;
			public bool license_management_enabled;
			public bool writeable_license_keys;
			public int removed_count;
			public string license_key;
			public string license_type;
			public string license_state;
			public List<string> license_feature_flags;
			public string issue_date;
			public string camera_serial;
			public List<LicenseInfo> license_keys;
		}

		public string type;
		public int status;

		public Payload payload;

		public CommandWithPayload(CommandMethod _method, Payload _payload)
		{
			type = _method.ToString();
			status = 0;
			payload = _payload;
		}

		public CommandMethod Type
		{
			get { return (CommandMethod)Enum.Parse(typeof(CommandMethod), type); }
		}
	}

	[Serializable]
	public class CommandWithPayloadArray
	{
		[Serializable]
		public struct Payload
		{
			public int device_id;
			public string type; // USB, Other
			public int clients;
			public bool streaming;
		}

		public string type;
		public int status;

		public List<Payload> payload;
		public CommandWithPayloadArray(CommandMethod _method, List<Payload> _payload)
		{
			type = _method.ToString();
			status = 0;
			payload = _payload;
		}

		public CommandMethod Type
		{
			get { return (CommandMethod)Enum.Parse(typeof(CommandMethod), type); }
		}
	}

	[Serializable]
	public class CommandWithString
	{
		public string type;
		public int status;

		public string payload;

		public CommandWithString(CommandMethod _method, string _payload = "")
		{
			type = _method.ToString();
			status = 0;
			payload = _payload;
		}

		public CommandMethod Type
		{
			get { return (CommandMethod)Enum.Parse(typeof(CommandMethod), type); }
		}
	}

	[Serializable]
	public class CommandWithBool
	{
		public string type;
		public int status;

		public bool payload;

		public CommandWithBool(CommandMethod _method, bool _payload = true)
		{
			type = _method.ToString();
			status = 0;
			payload = _payload;
		}

		public CommandMethod Type
		{
			get { return (CommandMethod)Enum.Parse(typeof(CommandMethod), type); }
		}
	}
	#endregion

	#region Commands
	/// <summary>
	/// Get Device specific information including Type, Serial, Firmware Version and USB Speed
	/// Gives different data based on device ID
	/// </summary>
	/// <param name="device_id"></param>
	/// <param name="result"></param>
	public void GetDeviceInfo(int device_id, System.Action<LeapDeviceInfo> result)
	{
		AddCommandToQueue(device_id, CommandMethod.GetDeviceInfo, result);
		SendCommand(new CommandWithPayload(CommandMethod.GetDeviceInfo, new CommandWithPayload.Payload { device_id = device_id }));
	}

	/// <summary>
	/// Get active device ID's, type and number of connections/client
	/// </summary>
	public void GetDevices(System.Action<List<LeapDevice>> result)
	{
		AddCommandToQueue(CommandMethod.GetDevices, result);
		SendCommand(new CommandWithBool(CommandMethod.GetDevices));
	}

	/// <summary>
	/// Get current service version
	/// </summary>
	public void GetServerInfo(int device_id, System.Action<string> result)
	{
		AddCommandToQueue(CommandMethod.GetServerInfo, result);
		SendCommand(new CommandWithString(CommandMethod.GetServerInfo));
	}

	/// <summary>
	/// Get the camera orientation
	/// </summary>
	/// <param name="device_id"></param>
	/// <param name="result"></param>
	public void GetCameraOrientation(int device_id, System.Action<CameraOrientation> result)
	{
		AddCommandToQueue(device_id, CommandMethod.GetCameraOrientation, result);
		SendCommand(new CommandWithPayload(CommandMethod.GetCameraOrientation, new CommandWithPayload.Payload { device_id = device_id }));
	}
	/// <summary>
	/// Set the camera orientation (and tracking mode)
	/// Will return the setup in force - normal (desktop mode) or inverted (HMD mode)
	/// </summary>
	public void SetCameraOrientation(int device_id, CameraOrientation orientation, System.Action<CameraOrientation> result)
	{
		AddCommandToQueue(device_id, CommandMethod.SetCameraOrientation, result);
		SendCommand(new CommandWithPayload(CommandMethod.SetCameraOrientation, new CommandWithPayload.Payload { device_id = device_id, camera_orientation = orientation.ToString() }));
	}

	/// <summary>
	/// Get whether the system is paused
	/// </summary>
	public void GetPause(System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.GetPause, result);
		SendCommand(new CommandWithBool(CommandMethod.GetPause));
	}
	/// <summary>
	/// Pause/Unpause the system
	/// Will return the setup in force - false (unpaused) or true (paused)
	/// </summary>
	public void SetPause(bool pause, System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.SetPause, result);
		SendCommand(new CommandWithBool(CommandMethod.SetPause, pause));
	}

	/// <summary>
	/// Get whether the system should send images
	/// </summary>
	public void GetAllowImages(System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.GetAllowImages, result);
		SendCommand(new CommandWithBool(CommandMethod.GetAllowImages));
	}
	/// <summary>
	/// Set whether the system should send images
	/// Will return the setup in force - false (No) or true (Yes)
	/// </summary>
	public void SetAllowImages(bool allow, System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.SetAllowImages, result);
		SendCommand(new CommandWithBool(CommandMethod.SetAllowImages, allow));
	}

	/// <summary>
	/// Get whether the EULA is agreed to
	/// </summary>
	public void GetEulaStatus(System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.GetEulaStatus, result);
		SendCommand(new CommandWithPayload(CommandMethod.GetEulaStatus, new CommandWithPayload.Payload()));
	}
	/// <summary>
	/// Set the EULA agreement status
	/// Will return the setup in force - false (No) or true (Yes)
	/// </summary>
	public void SetEulaStatus(bool allow, System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.SetEulaStatus, result);
		SendCommand(new CommandWithPayload(CommandMethod.SetEulaStatus, new CommandWithPayload.Payload() { eula_accepted = allow }));
	}

	/// <summary>
	/// Get whether analytics are enabled on the system
	/// </summary>
	public void GetAnalyticsEnabled(System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.GetAnalyticsEnabled, result);
		SendCommand(new CommandWithBool(CommandMethod.GetAnalyticsEnabled));
	}
	/// <summary>
	/// Set whether analytics are enabled on the system
	/// Will return the setup in force - false (No) or true (Yes)
	/// </summary>
	public void SetAnalyticsEnabled(bool enabled, System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.SetAnalyticsEnabled, result);
		SendCommand(new CommandWithBool(CommandMethod.SetAnalyticsEnabled, enabled));
	}

	/// <summary>
	/// Query whether Tilt HMD correction is enabled
	/// </summary>
	public void GetTiltHMDMountCorrection(System.Action<bool> result)
    {
		AddCommandToQueue(CommandMethod.GetTiltHMDMountCorrection, result);
		SendCommand(new CommandWithPayload(CommandMethod.GetTiltHMDMountCorrection, new CommandWithPayload.Payload()));
	}

	/// <summary>
	/// Set whether Tilt HMD correction is enabled
	/// </summary>
	public void SetTiltHMDMountCorrection(bool enabled, System.Action<bool> result)
    {
		AddCommandToQueue(CommandMethod.SetTiltHMDMountCorrection, result);
		SendCommand(new CommandWithPayload(CommandMethod.SetTiltHMDMountCorrection, new CommandWithPayload.Payload(){tilt_correction = enabled}));
	}

	/// <summary>
	/// Check if the system supports license management
	/// </summary>
	/// <param name="result"></param>
	public void GetSystemLicenseCapability(System.Action<bool> result)
	{
		AddCommandToQueue(CommandMethod.GetSystemLicenseCapability, result);
		SendCommand(new CommandWithPayload(CommandMethod.GetSystemLicenseCapability, new CommandWithPayload.Payload()));
	}
	
	/// <summary>
	/// Get Gemini license keys
	/// </summary>
	/// <param name="result"></param>
	public void GetLicenseInfo(System.Action<List<CommandWithPayload.Payload.LicenseInfo>> result)
	{
		AddCommandToQueue(CommandMethod.GetLicenseInfo, result);
		SendCommand(new CommandWithPayload(CommandMethod.GetLicenseInfo, new CommandWithPayload.Payload()));
	}
	
	/// <summary>
	/// Add/append a Gemini license key to the config file
	/// </summary>
	/// <param name="key"></param>
	/// <param name="result"></param>
	public void AddLicenseKey(string key, System.Action<string> result)
	{
		AddCommandToQueue(CommandMethod.AddLicenseKey, result);
		SendCommand(new CommandWithPayload(CommandMethod.AddLicenseKey, new CommandWithPayload.Payload() { license_key = key }));
	}

	/// <summary>
	/// Remove all matching Gemini license keys from the config file (-1 removes them all)
	/// </summary>
	/// <param name="key"></param>
	/// <param name="result"></param>
	public void RemoveLicenseKey(string key, System.Action<int> result)
	{
		AddCommandToQueue(CommandMethod.RemoveLicenseKey, result);
		SendCommand(new CommandWithPayload(CommandMethod.RemoveLicenseKey, new CommandWithPayload.Payload() { license_key = key }));
	}

	/// <summary>
	/// Tell the service this software would like to be notified whenever activation info is updated
	/// </summary>
	public void SubscribeActivationInfo()
    {
		AddCommandToQueue<bool>(CommandMethod.SubscribeActivationInfo, _=>{});
		SendCommand(new CommandWithPayload(CommandMethod.SubscribeActivationInfo, new CommandWithPayload.Payload()));
    }
	#endregion

	#region Special Functions

	/// <summary>
	/// This function is for using an in-app device serial to grab device info such as Device ID.
	/// Slower than GetDeviceInfo because it calls GetDevices() to get the active device ID's
	/// If they have the same serial, use the device info to grab the device ID for use with other API commands, e.g. Camera Orientation
	/// </summary>
	/// <param name="serial"></param>
	/// <param name="result"></param>
	private void GetDeviceInfoBySerial(string serial, System.Action<LeapDeviceInfo, LeapDevice> result)
	{
		StartCoroutine(GetDeviceInfoBySerialAsync(serial, result));
	}

	private IEnumerator GetDeviceInfoBySerialAsync(string serial, System.Action<LeapDeviceInfo, LeapDevice> result)
	{
		// Asynchoncity
		bool gotResult = false;
		LeapDeviceInfo deviceInfo = new LeapDeviceInfo();
		LeapDevice device = new LeapDevice();

		int numDevices = -1;
		int numInfos = 0;

		GetDevices((List<LeapDevice> devices) => {
			// Get number of devices
			numDevices = devices.Count;

			foreach (var itDevice in devices)
			{
				GetDeviceInfo(itDevice.DeviceID, (LeapDeviceInfo info) => {
					numInfos++;
					if (info.DeviceSerial == serial)
					{
						device = itDevice;
						deviceInfo = info;
						gotResult = true;
					}
					return;
				});
			}
			return;
		});

		// Ends when the serial is found or every device has answered without it
		while (!gotResult && numInfos != numDevices)
		{
			yield return new WaitForEndOfFrame();
		}

		result(deviceInfo, device);
	}
	#endregion

	#region Service Provider Integration
	
	private Coroutine _activeDeviceCoroutine = null;
	
	/// <summary>
	/// The device info for the device that we are getting diagnostic information for. Set to
	/// the first device connected when the connection starts.
	/// </summary>
	public LeapDeviceInfo ActiveDevice
	{
		get => _activeDevice;
		private set
		{
			if (value == _activeDevice) return;
			_activeDevice = value;
			OnActiveDeviceChanged?.Invoke(value);
		}
	}

	private float _oldTime;
	private float _maximumFrameTime = 10f;
	
	private LeapDeviceInfo _activeDevice;

	public System.Action<LeapDeviceInfo> OnActiveDeviceChanged;
	public System.Action<CommandWithPayload.Payload.LicenseInfo> OnActivationInfoReceived;
	public System.Action<string> OnNotificationReceived;

	private Leap.Unity.LeapServiceProvider _leapServiceProvider;
	private Leap.Controller _leapController;

	private void Start()
	{
		_config = FindObjectOfType<TrackingServiceConfig>();
		_leapServiceProvider = FindObjectOfType<Leap.Unity.LeapServiceProvider>();
		_leapController = _leapServiceProvider.GetLeapController();

		_oldTime = Time.fixedUnscaledTime;
		InitialiseConnection();
	}

	/// <summary>
	/// Starts trying to connect to the websocket
	/// </summary>
	private void InitialiseConnection()
	{
		StartCoroutine(InitialiseConnectionAsync());
	}

	/// <summary>
	/// Attempts to connect to the websocket API - will retry every frame until it succeeds,
	/// and starts waiting again after each disconnection
	/// </summary>
	/// <returns></returns>
	private IEnumerator InitialiseConnectionAsync()
	{
		yield return new WaitForEndOfFrame();
		while (true)
		{
			// Wait until we are connected to the service
			while (_leapController == null || !_leapController.IsServiceConnected)
			{
				yield return new WaitForEndOfFrame();
			}
			// Connect to websocket API
			_client = new WebSocket($"ws://{_config.ServerIP}:{_config.ServerPort}");
			_client.OnMessage += OnMessage;
			_client.Connect();
			if (!_client.IsAlive)
			{
				yield return new WaitForEndOfFrame();
				continue;
			}
			_connected = true;
			OnApiConnectionChange?.Invoke(_connected);
			Debug.Log("LeapDiagnosticAPI connected to " + _config.ServerIP);

			if (_activeDeviceCoroutine != null)
				StopCoroutine(_activeDeviceCoroutine);

			_activeDeviceCoroutine = StartCoroutine(SetInitialActiveDevice());

			// Wait for service and websocket to disconnect
			while (_leapController != null && _leapController.IsServiceConnected)
			{
				yield return new WaitForEndOfFrame();
			}
			// Cleanup
			_client.Close();
			_connected = false;
			OnApiConnectionChange?.Invoke(_connected);
			Debug.LogWarning("LeapDiagnosticAPI disconnected from " + _config.ServerIP);
		}
	}

	private IEnumerator SetInitialActiveDevice()
	{
		while (_leapServiceProvider == null || _leapServiceProvider.Devices.Count == 0 || _client == null || !_client.IsAlive)
		{
			yield return new WaitForEndOfFrame();
		}

		var initialDeviceSN = _leapServiceProvider.Devices[0].SerialNumber;

		if (ActiveDevice.DeviceSerial != null)
        {
			var preferredDeviceIndex = _leapServiceProvider.Devices.FindIndex(x => x.SerialNumber == ActiveDevice.DeviceSerial);
			if (preferredDeviceIndex != -1)
				initialDeviceSN = _leapServiceProvider.Devices[preferredDeviceIndex].SerialNumber;
		}

		Debug.Log("LeapDiagnosticAPI trying to find device ID for " + initialDeviceSN);

		GetDeviceInfoBySerial(initialDeviceSN, (deviceInfo, device) => 
		{
			if(deviceInfo.DeviceID == 0)
            {
				Debug.LogWarning("LeapDiagnosticAPI tried setting initial active device info, but it couldn't be located!");
				return;
			}
			Debug.Log("LeapDiagnosticAPI found ID " + deviceInfo.DeviceID + " for " + deviceInfo.DeviceSerial);
			ActiveDevice = deviceInfo;
		});
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
		_client?.Close();
	}

	/// <summary>
	/// Add command to the queue with callback
	/// </summary>
	private void AddCommandToQueue<T>(int device_id, CommandMethod type, System.Action<T> result)
	{
		_mut.WaitOne();
		if (!_commandQueueWithID.ContainsKey(device_id))
		{
			_commandQueueWithID.Add(device_id, new Dictionary<CommandMethod, List<System.Action<System.Object>>>());
		}
		if (!_commandQueueWithID[device_id].ContainsKey(type))
		{
			_commandQueueWithID[device_id].Add(type, new List<System.Action<System.Object>>());
		}
		_commandQueueWithID[device_id][type].Add(data => { result((T)data); });
		_mut.ReleaseMutex();
	}

	/// <summary>
	/// Add command to the queue with callback
	/// </summary>
	private void AddCommandToQueue<T>(CommandMethod type, System.Action<T> result)
	{
		_mut.WaitOne();
		if (!_commandQueue.ContainsKey(type))
		{
			_commandQueue.Add(type, new List<System.Action<System.Object>>());
		}
		_commandQueue[type].Add(data => { result((T)data); });
		_mut.ReleaseMutex();
	}

	// Handle websocket messages
	private void OnMessage(System.Object sender, MessageEventArgs e)
	{
		if (e.Data == null || e.RawData.Length == 0 || e.RawData[0] == 0x03)
        {
			return;
		}

		try
		{
			
			var response = JsonUtility.FromJson<InitialMessageResponse>(e.Data);
			if (response.status != 0 && response.type != "GetDeviceInfo")
				Debug.LogWarning("LeapDiagnosticAPI response for " + response.type + " had unexpected status: " + response.status + "\n" + e.Data);
			List<Action<System.Object>> tempCommandQueue = null;

			System.Object data = null;

			switch (response.type)
			{
				// All the commands that have (DeviceID, orientation) as their payload
				case "SetCameraOrientation":
				case "GetCameraOrientation":
					{
						var orientationData = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueueWithID[orientationData.payload.device_id][orientationData.Type];

						switch (orientationData.payload.camera_orientation)
						{
							case "normal":
							case "fixednormal":
							case "fixed-normal":
							case "default":
								data = CameraOrientation.normal;
								break;
							case "inverted":
							case "fixedinverted":
							case "fixed-inverted":
							case "reversed":
								data = CameraOrientation.inverted;
								break;
							default:
								Debug.LogWarning("Unsupported orientation - defaulting to NORMAL");
								data = CameraOrientation.normal;
								break;
						}
					}
					break;

				// Return the camera info after the device serial is requested
				case "GetDeviceInfo":
					{
						var deviceInfo = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueueWithID[deviceInfo.payload.device_id][deviceInfo.Type];
						data = new LeapDeviceInfo
						{
							DeviceID = deviceInfo.payload.device_id,
							DeviceFirmware = deviceInfo.payload.device_firmware,
							DeviceSerial = deviceInfo.payload.device_serial,
							DeviceType = deviceInfo.payload.device_hardware,
							DeviceUSBSpeed = deviceInfo.payload.device_usb_speed,
						};
					}
					break;

				// Return the connected devices
				case "GetDevices":
					{
						var devicesArray = JsonUtility.FromJson<CommandWithPayloadArray>(e.Data);
						tempCommandQueue = _commandQueue[devicesArray.Type];
						List<LeapDevice> devices = new List<LeapDevice>();
						for (int i = 0; i < devicesArray.payload.Count; i++)
						{
							devices.Add(new LeapDevice
							{
								DeviceID = devicesArray.payload[i].device_id,
								DeviceType = devicesArray.payload[i].type,
								Clients = devicesArray.payload[i].clients,
								Streaming = devicesArray.payload[i].streaming
							});
						}
						data = devices;
					}
					break;

				case "GetServerInfo":
					{
						var serverInfo = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueue[serverInfo.Type];
						data = serverInfo.payload.server_version;
					}
					break;

				// All the commands that have (BOOL) as their payload
				case "SetEulaStatus":
				case "GetEulaStatus":
					{
						var eulaPayload = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueue[eulaPayload.Type];
						data = eulaPayload.payload.eula_accepted;
					}
					break;
				
				
				case "SetTiltHMDMountCorrection":
				case "GetTiltHMDMountCorrection":
				{
					var tiltResponse = JsonUtility.FromJson<CommandWithPayload>(e.Data);
					tempCommandQueue = _commandQueue[tiltResponse.Type];
					data = tiltResponse.payload.tilt_correction;
					break;
				}
				
				case "SetAllowImages":
				case "GetAllowImages":
				case "GetPause":
				case "SetPause":
				case "SetAnalyticsEnabled":
				case "GetAnalyticsEnabled":
					{
						var boolResponse = JsonUtility.FromJson<CommandWithBool>(e.Data);
						tempCommandQueue = _commandQueue[boolResponse.Type];
						data = boolResponse.payload;
					}
					break;

				// Return whether the system supports license management
				case "GetSystemLicenseCapability":
					{
						var boolResponse = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueue[boolResponse.Type];
						data = boolResponse.payload.license_management_enabled && boolResponse.payload.writeable_license_keys;
					}
					break;
				
				case "GetLicenseInfo":
					{
						var response2 = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueue[response2.Type];
						data = response2.payload.license_keys;
					}
					break;
				
				// Return the added licence key
				case "AddLicenseKey":
					{
						var response2 = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueue[response2.Type];
						data = response2.payload.license_key;
					}
					break;
				
				// Return the number of matching license keys that were removed from the config file
				case "RemoveLicenseKey":
					{
						var response2 = JsonUtility.FromJson<CommandWithPayload>(e.Data);
						tempCommandQueue = _commandQueue[response2.Type];
						data = response2.payload.removed_count;
					}
					break;

				// Event for activation changes
				case "ActivationInfo":
					{
						var response2 = JsonUtility.FromJson<CommandWithPayload>(e.Data);

						// As event only has one payload, we make a struct to wrap the data to match the response of the normal licence queries in its payload struct
						OnActivationInfoReceived?.Invoke(
							new CommandWithPayload.Payload.LicenseInfo {
								license_key = response2.payload.license_key,
								license_type = response2.payload.license_type,
								license_state = response2.payload.license_state,
								license_feature_flags = response2.payload.license_feature_flags,
								activations = new List<CommandWithPayload.Payload.LicenseInfo.ActivationInfo> {
									new CommandWithPayload.Payload.LicenseInfo.ActivationInfo() {
										issue_date = response2.payload.issue_date,
										camera_serial = response2.payload.camera_serial
									}
								}
							}
						);
					}
					return;
				
				case "Notification":
				{
					var stringResponse = JsonUtility.FromJson<CommandWithString>(e.Data);
					Debug.Log("Leap Service Notification:\n" + (stringResponse == null || stringResponse.payload == null ? "NULL" : stringResponse.payload));
					OnNotificationReceived?.Invoke(stringResponse is {payload: { }} ? stringResponse.payload : null);
					return;
				}

				default:
					Debug.LogWarning("LeapDiagnosticAPI unimplemented response type: " + response.type);
					return;
			}

			// Take the queued commands and clear the queue under the lock, then call them
			_mut.WaitOne();
			var commands = tempCommandQueue.ToArray();
			tempCommandQueue.Clear();
			_mut.ReleaseMutex();
			for (int i = 0; i < commands.Length; i++)
			{
				commands[i](data);
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning(ex.Message + "\n" + e.Data);
		}
	}

	// Structs for simple parsing of info
	public struct LeapDeviceInfo
	{
		public int DeviceID;
		public string DeviceType;
		public string DeviceSerial;
		public string DeviceFirmware;
		public int DeviceUSBSpeed;

		public override bool Equals(object obj)
		{
			if (obj is LeapDeviceInfo info)
			{
				return DeviceID == info.DeviceID &&
				       DeviceType == info.DeviceType &&
				       DeviceSerial == info.DeviceSerial &&
				       DeviceFirmware == info.DeviceFirmware &&
				       DeviceUSBSpeed == info.DeviceUSBSpeed;
			}
			else
            {
				return false;
            }
		}

		public override int GetHashCode()
		{
			var hashCode = 902674760;
			hashCode = hashCode * -1521134295 + DeviceID.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceType);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceSerial);
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceFirmware);
			hashCode = hashCode * -1521134295 + DeviceUSBSpeed.GetHashCode();
			return hashCode;
		}

		public static bool operator ==(LeapDeviceInfo x, LeapDeviceInfo y)
        {
			return x.Equals(y);
        }

		public static bool operator !=(LeapDeviceInfo x, LeapDeviceInfo y)
		{
			return !(x == y);
		}
	}

	public struct LeapDevice
	{
		public int DeviceID;
		public string DeviceType;
		public int Clients;
		public bool Streaming;
	}

	private struct InitialMessageResponse
	{
		public string type;
		public int status;
	}

	#endregion

	#region Queue
	public void SendCommand(System.Object command)
	{
		_mut.WaitOne();
		_queuedCommands.Add(command);
		_mut.ReleaseMutex();
	}

	private void Update()
	{
		_mut.WaitOne();
		if (_queuedCommands.Count > 0)
		{
			for (int i = 0; i < _queuedCommands.Count; i++)
			{
				// Send command to websocket
				StartCoroutine(SendCommandAsync(JsonUtility.ToJson(_queuedCommands[i])));
			}
			_queuedCommands.Clear();
		}
		_mut.ReleaseMutex();
	}

	private void FixedUpdate()
	{
		TestForSystemSleep();
	}

	/**
	 * Monitors and tests for system sleep, or long frame spikes
	 *
	 * Stops co-routines and drops the websocket connection,
	 * to re-establish it when the system wakes.
	 */
	private void TestForSystemSleep()
	{
		// Detect Sleep
		var currentTime = Time.fixedUnscaledTime;

		if (currentTime - _oldTime > _maximumFrameTime)
		{
			StopAllCoroutines();
			_client?.Close();
			InitialiseConnection();
		}

		_oldTime = currentTime;
	}

	private IEnumerator SendCommandAsync(string command)
    {
		while (_client == null || !_client.IsAlive)
        {
			yield return new WaitForEndOfFrame();
		}

		_client.Send(command);
	}
	#endregion
}
