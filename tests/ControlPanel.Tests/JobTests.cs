/*
 * Each test starts a Panel, sometimes with device descriptions, and disposes it through using at
 * the end. It drives the panel with path-addressed commands ("click", "choose path n", "toggle",
 * "type path text"). Because results appear over later frames, it mostly waits with Until or
 * UntilShows, while Line returns null for a path that is not present, which is how hidden rows are
 * asserted. Restart is used to check that a choice is read back in a new run. Tests that change
 * the registry, StreamingAssets files or command-line tools put them back in finally.
 */
using System;
using System.IO;
using Leap.Unity;
using Microsoft.Win32;
using UnityEngine;
using Xunit;

/// <summary>One test a job, through the start's scene against the tracking-service stand-in.</summary>
public class JobTests
{
	[Fact]
	public void StatusIsActiveWithAStreamingDeviceAndStoppedWithoutTheService()
	{
		using var panel = new Panel(Panel.LMC2);
		// Shown values are quoted in a line, so "\"Active\"" matches the whole value and not text
		// that merely contains it.
		panel.UntilShows("Panel/Status/State", "\"Active\"");
		panel.Service.Stop();
		panel.UntilShows("Panel/Status/State", "\"Stopped\"");
		panel.UntilShows("Panel/Warnings/List/WarningRow(Clone)/Text", "Tracking service not running");
	}

	[Fact]
	public void ActiveDevicePanelShowsNameIconRatesAndVersions()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilShows("Panel/Status/Device", "\"Leap Motion Controller 2\"");
		Assert.NotNull(panel.Line("Panel/Status/Icons/Leap Motion Controller 2"));
		// Only the icon for the streaming device may be present; the Disconnected one must be
		// absent.
		Assert.Null(panel.Line("Panel/Status/Icons/Disconnected"));
		panel.UntilShows("Panel/Status/Info/DeviceFps", " fps");
		panel.UntilShows("Panel/Status/Info/DeviceMs", " ms");
		panel.UntilShows("Panel/Status/Info/AppFps", " fps");
		// The service version starts empty ("\"\"") and is filled in later, so it is awaited
		// before its format is checked.
		panel.Until(() => !panel.Shows("Panel/Status/Info/ServiceVersion", "\"\""), "service version");
		Assert.Matches("\"[0-9]+\\.[0-9]+\\.[0-9]+\"", panel.Line("Panel/Status/Info/ServiceVersion"));
		// Only major.minor is required for the panel's own version; here it comes from
		// Application.version, e.g. assembly version 1.2.0 gives "1.2.0".
		Assert.Matches("\"[0-9]+\\.[0-9]+", panel.Line("Panel/Status/Info/Version"));
	}

	[Fact]
	public void DeviceListShowsEachDeviceAndChoosesTheActiveOne()
	{
		// A second device is added to the default one; path index [1] then picks its row, and the
		// unindexed DeviceRow(Clone) path is the first row, which is marked Selected.
		using var panel = new Panel(Panel.LMC2, "LMC,LP10002,3");
		panel.Until(() => panel.Line("Panel/DeviceButton") != null, "device button");
		panel.Do("click Panel/DeviceButton");
		panel.UntilShows("Panel/Devices/List/DeviceRow(Clone)[1]/Serial", "LP10002");
		Assert.Contains("\"Leap Motion Controller\"", panel.Line("Panel/Devices/List/DeviceRow(Clone)[1]/Type"));
		Assert.Contains("active client(s)", panel.Line("Panel/Devices/List/DeviceRow(Clone)[1]/Firmware"));
		Assert.Contains("\"Selected\"", panel.Line("Panel/Devices/List/DeviceRow(Clone)/Select/Label"));
		panel.Do("click Panel/Devices/List/DeviceRow(Clone)[1]/Select");
		panel.UntilShows("Panel/Status/Device", "\"Leap Motion Controller\"");
		// Selecting the second row must also point the provider at that device's serial.
		Assert.Equal("LP10002", UnityEngine.Object.FindObjectOfType<LeapServiceProvider>().SpecificSerialNumber);
	}

	[Fact]
	public void TrackingModeChangeShowsLoadingThenTheConfirmedMode()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilDeviceChosen();
		panel.Do("choose Panel/Mode 2");
		// Read without waiting, so the loading warning must be there in the same step as the
		// choice.
		Assert.Contains("Loading tracking mode", panel.Line("Panel/Warnings/List/WarningRow(Clone)[3]/Text"));
		// Mode stays disabled while the change is pending; option 2 must end enabled and showing
		// Screentop.
		panel.Until(() => !panel.Shows("Panel/Mode", "[disabled]") && panel.Shows("Panel/Mode", "= Screentop"), "screentop confirmed");
		panel.Until(() => panel.Line("Panel/Warnings/List/WarningRow(Clone)[3]/Text") == null, "loading warning hidden");
	}

	[Fact]
	public void CameraOrientationIsSetOnTheServiceForTheActiveDevice()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilDeviceChosen();
		panel.Until(() => !panel.Shows("Panel/Orientation", "[disabled]"), "orientation ready");
		// Option 1 is Inverted; the dropdown is disabled until the change is confirmed.
		panel.Do("choose Panel/Orientation 1");
		panel.Until(() => !panel.Shows("Panel/Orientation", "[disabled]") && panel.Shows("Panel/Orientation", "= Inverted"), "inverted");
		// After Restart the panel must show Inverted again, so the choice outlives the panel run.
		panel.Restart();
		panel.UntilShows("Panel/Orientation", "= Inverted");
	}

	[Fact]
	public void ServiceSettingTogglesFollowAndSetTheService()
	{
		using var panel = new Panel(Panel.LMC2);
		// Images must read on and be enabled first, so the toggle below turns it off and not on.
		panel.Until(() => panel.Shows("Panel/Images", "[on]") && !panel.Shows("Panel/Images", "[disabled]"), "images on");
		Assert.NotNull(panel.Line("Panel/HandRender"));
		panel.UntilShows("Panel/Analytics", "[off]");
		panel.Do("toggle Panel/Images");
		panel.Do("toggle Panel/Analytics");
		// Turning images off removes HandRender from the shown lines.
		panel.Until(() => panel.Line("Panel/HandRender") == null, "hand render hidden");
		panel.Restart();
		// After Restart both toggles must show the flipped values, and Analytics must be enabled
		// again.
		panel.Until(() => panel.Shows("Panel/Images", "[off]") && panel.Shows("Panel/Analytics", "[on]") && !panel.Shows("Panel/Analytics", "[disabled]"), "values kept by the service");
	}

	[Fact]
	public void LicenceAgreementPromptHidesOnceAccepted()
	{
		using var panel = new Panel(Panel.LMC2);
		// The prompt is waited for until it is visible and its Accept toggle is enabled; Accept
		// starts off.
		panel.Until(() => !panel.Shows("Panel/Eula", "[hidden]") && !panel.Shows("Panel/Eula/Accept", "[disabled]"), "prompt shown");
		Assert.Contains("[off]", panel.Line("Panel/Eula/Accept"));
		panel.Do("toggle Panel/Eula/Accept");
		panel.UntilShows("Panel/Eula", "[hidden]");
		Assert.Contains("[on]", panel.Line("Panel/Eula/Accept"));
	}

	[Fact]
	public void TiltCorrectionRowForLmc2HeadMountedSetsTheServiceAndTurnsTheHands()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilDeviceChosen();
		// No XR row in the default mode; choosing mode 1 shows it, but its Tilt part stays absent
		// until the header is expanded.
		Assert.Null(panel.Line("Panel/XR"));
		panel.Do("choose Panel/Mode 1");
		panel.Until(() => panel.Line("Panel/XR") != null, "XR row shown");
		Assert.Null(panel.Line("Panel/XR/Tilt"));
		panel.Do("click Panel/XR/Header/Expand");
		Assert.Contains("[off]", panel.Line("Panel/XR/Tilt/Slide"));
		var hand = GameObject.FindObjectOfType<LeapOffsetRenderer>().transform;
		// The hands start at Euler(-90, -180, 0); turning tilt on must bring them to (-75, -180,
		// 0), 15 degrees more on X.
		Assert.Equal(Quaternion.Euler(-90f, -180f, 0f), hand.localRotation);
		panel.Do("toggle Panel/XR/Tilt/Slide");
		panel.Until(() => hand.localRotation.Equals(Quaternion.Euler(-75f, -180f, 0f)), "hands turned by the tilt");
		// With the XRSettingControl destroyed at once, switching back to Desktop must still leave
		// the XR row present.
		GameObject.DestroyImmediate(GameObject.FindObjectOfType<XRSettingControl>());
		panel.Do("choose Panel/Mode 0");
		panel.UntilShows("Panel/Mode", "= Desktop");
		panel.Until(() => !panel.Shows("Panel/Mode", "[disabled]"), "desktop mode confirmed");
		Assert.NotNull(panel.Line("Panel/XR"));
		panel.Restart();
		// Passing true also searches inactive objects, so the control is found even if its row is
		// not active after restart.
		panel.Until(() => GameObject.FindObjectOfType<LegacyToggleControl>(true).UsingLegacyToggle, "tilt kept by the service");
	}

	[Fact]
	public void CameraFeedChoicesApplyAndAreRestoredNextRun()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.Until(() => panel.Line("Panel/Feed/FeedType") != null, "feed shown");
		// FeedRight is absent with the first feed type; choosing type 1 (Dual) adds it.
		Assert.Null(panel.Line("Panel/HandRender/FeedRight"));
		panel.Do("choose Panel/Feed/FeedType 1");
		panel.Do("toggle Panel/Feed/Mirror");
		panel.Do("toggle Panel/Feed/Distortion");
		Assert.NotNull(panel.Line("Panel/HandRender/FeedRight"));
		// Checked without waiting, so the mirror must already have set HandRender's x scale to -1.
		Assert.Equal(-1f, Panel.Find<Transform>("HandRender").localScale.x);
		panel.Restart();
		Assert.Contains("= Dual", panel.Line("Panel/Feed/FeedType"));
		Assert.Contains("[on]", panel.Line("Panel/Feed/Mirror"));
		Assert.Contains("[on]", panel.Line("Panel/Feed/Distortion"));
		Assert.NotNull(panel.Line("Panel/HandRender/FeedRight"));
		// With Dual chosen and Distortion on, FeedLeft's material must be the one named
		// DualDistorted after restart.
		Assert.Equal("DualDistorted", Panel.Find<Renderer>("FeedLeft").sharedMaterial.name);
	}

	[Fact]
	public void WarningsForUnpluggedDeviceUsb2AndLowFrameRate()
	{
		// The only device given is an LMC2 with serial LP22001, which must raise the USB 2
		// warning.
		using var panel = new Panel("Leap Motion Controller 2,LP22001,2");
		panel.UntilShows("Panel/Warnings/List/WarningRow(Clone)[5]/Text", "USB 2");
		// Service.Command sets the device's frame rate to 30, which must raise the low frame-rate
		// warning; unplugging it then must show no device and a Disconnected status.
		panel.Service.Command("fps LP22001 30");
		panel.UntilShows("Panel/Warnings/List/WarningRow(Clone)[6]/Text", "Low device frame rate");
		panel.Service.Command("unplug LP22001");
		panel.UntilShows("Panel/Warnings/List/WarningRow(Clone)[1]/Text", "No hand tracking device connected");
		Assert.Contains("\"Disconnected\"", panel.Line("Panel/Status/Device"));
	}

	[Fact]
	public void HelpPopUpShowsItsMessageWithItsLinkAndCloses()
	{
		using var panel = new Panel();
		// The link is absent until a help topic that has one is opened; HelpOrientation replaces
		// it with a topic without a link, and closing leaves none.
		Assert.Null(panel.Line("Panel/Help/Link"));
		panel.Do("click Panel/HelpLogs");
		panel.UntilShows("Panel/Help/Title", "Help - Tracking logs");
		Assert.Contains("log folder", panel.Line("Panel/Help/Body"));
		Assert.NotNull(panel.Line("Panel/Help/Link"));
		panel.Until(() => !panel.Shows("Panel/Help", "[hidden]"), "help shown");
		panel.Do("click Panel/HelpOrientation");
		Assert.Null(panel.Line("Panel/Help/Link"));
		panel.Do("click Panel/Help/Close");
		panel.UntilShows("Panel/Help", "[hidden]");
		Assert.Null(panel.Line("Panel/Help/Link"));
	}

	[Fact]
	public void OpenXRToggleRunsTheElevatorAndRereadsTheRegistry()
	{
		const string layers = "SOFTWARE\\Khronos\\OpenXR\\1\\ApiLayers\\Implicit";
		var elevator = Path.Combine(Application.streamingAssetsPath, "Elevator.exe");
		using (var key = Registry.LocalMachine.CreateSubKey(layers))
		{
			// A layer value of 0 must read as the switch on; toggling it off must make the
			// Elevator write 1.
			key.SetValue("UltraleapHandTracking.json", 0, RegistryValueKind.DWord);
		}
		try
		{
			using var panel = new Panel();
			panel.UntilShows("Panel/OpenXR/Group/Switch", "[on]");
			panel.Do("toggle Panel/OpenXR/Group/Switch");
			panel.Until(() => { using var key = Registry.LocalMachine.OpenSubKey(layers); return Equals(1, key.GetValue("UltraleapHandTracking.json")); }, "layer value 1");
			panel.Until(() => panel.Shows("Panel/OpenXR/Group/Switch", "[off]") && !panel.Shows("Panel/OpenXR/Group/Switch", "[disabled]"), "toggle off again");
			// An Elevator that can't be started, as when the elevation prompt is declined.
			File.Move(elevator, elevator + ".bak");
			// An empty file replaces the Elevator; after that toggle the switch must fall back to
			// the stored state, off and enabled.
			File.WriteAllText(elevator, "");
			panel.Do("toggle Panel/OpenXR/Group/Switch");
			panel.Until(() => panel.Shows("Panel/OpenXR/Group/Switch", "[off]") && !panel.Shows("Panel/OpenXR/Group/Switch", "[disabled]"), "stored state shown after the refusal");
		}
		finally
		{
			// Restores only if the move happened, so an earlier failure does not delete the real
			// Elevator.exe.
			if (File.Exists(elevator + ".bak"))
			{
				File.Delete(elevator);
				File.Move(elevator + ".bak", elevator);
			}
			Registry.LocalMachine.DeleteSubKeyTree(layers, false);
		}
	}

	[Fact]
	public void LicenceStatusShowsCoreWithItsManageButton()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilShows("Panel/Sidebar/Licence/Tag", "\"CORE\"");
		Assert.Contains("Licensed for personal use.", panel.Line("Panel/Sidebar/Licence/Desc"));
		// The Manage button is hidden at first and must come up on its own.
		panel.Until(() => !panel.Shows("Panel/Sidebar/Licence/Manage", "[hidden]"), "manage button");
	}

	[Fact]
	public void ActivatingAKeyIsRefusedAndRemovingItRestoresCore()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilShows("Panel/Sidebar/Licence/Tag", "\"CORE\"");
		panel.Do("click Panel/Sidebar/Licence/Manage");
		panel.Until(() => !panel.Shows("Panel/Licences/Activation", "[hidden]"), "activation shown");
		panel.Do("type Panel/Licences/Activation/Key ABCD-1234");
		// An activation attempt must show its notification, then the error text, and turn the
		// button into Remove.
		panel.Do("click Panel/Licences/Activation/Activate");
		panel.UntilShows("Panel/Licences/Activation/Notifications/Notification(Clone)/Text", "Activating licence...");
		panel.UntilShows("Panel/Sidebar/Licence/Desc", "An unexpected error occured while activating Pro");
		panel.UntilShows("Panel/Licences/Activation/Activate/Label", "\"Remove\"");
		panel.Do("click Panel/Licences/Activation/Activate");
		panel.UntilShows("Panel/Sidebar/Licence/Desc", "Licensed for personal use.");
		// Waits until the Notifications line is not empty and the whole output of
		// EngineHost.Command("show") contains the removal text.
		panel.Until(() => (panel.Line("Panel/Licences/Activation/Notifications") ?? "") != "" && EngineHost.Command("show").Contains("Licence removed."), "removed notification");
	}

	[Fact]
	public void InfoButtonHidesAndShowsItsPanelAndTheDeviceButtonOpensTheList()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.Until(() => panel.Line("Panel/DeviceButton") != null, "device button");
		panel.Do("click Panel/Status/InfoButton");
		// The label changes in the same step as the click, while the Info panel hides later and
		// the button is disabled until the fade ends.
		Assert.Contains("\"Show Info\"", panel.Line("Panel/Status/InfoButton/Label"));
		panel.UntilShows("Panel/Status/Info", "[hidden]");
		panel.Until(() => !panel.Shows("Panel/Status/InfoButton", "[disabled]"), "button back after the fade");
		panel.Do("click Panel/Status/InfoButton");
		panel.Until(() => !panel.Shows("Panel/Status/Info", "[hidden]"), "info shown");
		panel.Do("click Panel/DeviceButton");
		panel.Until(() => !panel.Shows("Panel/Devices", "[hidden]"), "device list open");
	}

	[Fact]
	public void OnLinuxTheDesktopExtensionIsEnabled()
	{
		// Fakes.Install replaces gsettings and gnome-extensions, and Fakes.Calls gives what each
		// was called with, so the panel's start-up calls can be checked.
		var gsettings = Fakes.Install("gsettings");
		var extensions = Fakes.Install("gnome-extensions");
		using var panel = new Panel();
		panel.Until(() => Fakes.Calls(extensions).Contains("enable info@ultraleap.com"), "extension enabled");
		Assert.Contains("set org.gnome.shell disable-user-extensions false", Fakes.Calls(gsettings));
	}

	[Fact]
	public void CapsuleColoursFollowTheOtherHand()
	{
		using var panel = new Panel();
		// A frame runs before the two hands are looked up and another after the colours are set;
		// within that frame red and blue must reach the right hand as its sphere and cylinder
		// colours.
		EngineHost.Frame();
		var from = Panel.Find<CapsuleHand>("CapsuleLeft");
		var to = Panel.Find<CapsuleHand>("CapsuleRight");
		from.SetCustomColours(new Color(1f, 0f, 0f), new Color(0f, 0f, 1f));
		EngineHost.Frame();
		Assert.Equal(new Color(1f, 0f, 0f), to.SphereColour);
		Assert.Equal(new Color(0f, 0f, 1f), to.CylinderColour);
	}
}
