using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests
{
	[Fact]
	public void ServiceStatusPrioritiesStoppedBeatsPausedBeatsTrackingBeatsIdle()
	{
		// With no devices plugged, the panel must first reach the idle state; each later step adds
		// a condition that should outrank the one before.
		using var panel = new Panel();
		panel.UntilShows("Panel/Status/State", "\"Idle [No Devices]\"");
		panel.Service.Command("plug " + Panel.LMC2);
		panel.UntilShows("Panel/Status/State", "\"Active\"");
		// The pause goes straight through the API rather than a click, and its callback is
		// ignored; only the status text is checked.
		Object.FindObjectOfType<LeapDiagnosticAPI>().SetPause(true, paused => { });
		panel.UntilShows("Panel/Status/State", "\"Paused\"");
		panel.Service.Stop();
		panel.UntilShows("Panel/Status/State", "\"Stopped\"");
	}

	[Fact]
	public void LicensingRemovesEveryKeyWhenTheServiceHoldsSeveral()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilShows("Panel/Sidebar/Licence/Tag", "\"CORE\"");
		var api = Object.FindObjectOfType<LeapDiagnosticAPI>();
		api.AddLicenseKey("KEY-A", key => { });
		api.AddLicenseKey("KEY-B", key => { });
		// Recording KEY-B means both keys reached the service, which is the moment the description
		// is expected to carry the activation error.
		panel.Until(() => Licensing.Instance.License?.license_key == "KEY-B", "second key recorded");
		Assert.Contains("An unexpected error occured while activating Pro", panel.Line("Panel/Sidebar/Licence/Desc"));
		Licensing.Instance.RefreshLicenseInfo();
		panel.UntilShows("Panel/Sidebar/Licence/Desc", "Licensed for personal use.");
		Assert.Null(Licensing.Instance.License);
		// -1 cannot be a key count, so the wait cannot pass before the callback answers.
		int held = -1;
		api.GetLicenseInfo(keys => held = keys.Count);
		panel.Until(() => held == 0, "no key left on the service");
	}

	[Fact]
	public void AKeyAddedWithoutACameraAsksForOne()
	{
		using var panel = new Panel();
		panel.UntilShows("Panel/Sidebar/Licence/Tag", "\"CORE\"");
		Object.FindObjectOfType<LeapDiagnosticAPI>().AddLicenseKey("KEY-A", key => { });
		panel.UntilShows("Panel/Sidebar/Licence/Desc", "Please connect a camera to activate Pro");
		Assert.Contains("\"CORE\"", panel.Line("Panel/Sidebar/Licence/Tag"));
	}

	[Fact]
	public void ActivationIsGatedWithoutACameraAndRefusesAnEmptyKey()
	{
		using var panel = new Panel();
		panel.UntilShows("Panel/Sidebar/Licence/Tag", "\"CORE\"");
		// Do also asserts that the click command printed nothing.
		panel.Do("click Panel/Sidebar/Licence/Manage");
		panel.UntilShows("Panel/Licences/Gating/Text", "No camera connected");
		Assert.Contains("[hidden]", panel.Line("Panel/Licences/Activation"));
		panel.Service.Command("plug " + Panel.LMC2);
		// Shows treats "[hidden]" specially, so this negated check passes only once the activation
		// block is visible.
		panel.Until(() => !panel.Shows("Panel/Licences/Activation", "[hidden]"), "activation shown");
		panel.UntilShows("Panel/Licences/Gating", "[hidden]");
		// No key has been typed, so the click sends an empty key.
		panel.Do("click Panel/Licences/Activation/Activate");
		panel.UntilShows("Panel/Licences/Activation/Notifications/Notification(Clone)/Text", "Please enter a licence key.");
		int held = -1;
		Object.FindObjectOfType<LeapDiagnosticAPI>().GetLicenseInfo(keys => held = keys.Count);
		panel.Until(() => held == 0, "no key sent");
	}

	[Fact]
	public void ActivationWithoutAPingReplyAsksForTheInternet()
	{
		using var panel = new Panel(Panel.LMC2);
		// This overwrites the config the constructor wrote, dropping "enabled". Restart rebuilds
		// the scene so it reads the new ping address, which the test expects to get no reply.
		File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "LicensingConfig.json"), "{\"pingAddress\": \"0.0.0.0\"}");
		panel.Restart();
		panel.UntilShows("Panel/Sidebar/Licence/Tag", "\"CORE\"");
		panel.Do("click Panel/Sidebar/Licence/Manage");
		panel.UntilShows("Panel/Licences/Gating/Text", "No internet connection");
		Assert.Contains("[hidden]", panel.Line("Panel/Licences/Activation"));
	}

	[Fact]
	public void ModeChangedByAnotherApplicationWarnsForAWhile()
	{
		using var panel = new Panel(Panel.LMC2);
		panel.UntilDeviceChosen();
		// A second client on the plugin socket plays the other application.
		using var other = new WebSocketSharp.WebSocket("ws://127.0.0.1:1024/plugin");
		other.Connect();
		other.Send("{\"type\": \"open\", \"serial\": \"LP22001\"}");
		other.Send("{\"type\": \"mode\", \"mode\": \"hmd\"}");
		// Seeing the first change confirms the panel follows this client before the second change
		// is checked.
		panel.UntilShows("Panel/Mode", "= Head Mounted");
		other.Send("{\"type\": \"mode\", \"mode\": \"desktop\"}");
		panel.UntilShows("Panel/Warnings/List/WarningRow(Clone)[4]/Text", "changed by another application");
		Assert.Contains("= Desktop", panel.Line("Panel/Mode"));
		// No further command is sent, so the warning must clear by itself.
		panel.Until(() => panel.Line("Panel/Warnings/List/WarningRow(Clone)[4]") == null, "warning over by itself");
	}

	[Fact]
	public void DiagnosticApiGoesOnAfterAReplyForADeviceItNeverAskedAbout()
	{
		using var panel = new Panel(Panel.LMC2);
		var api = Object.FindObjectOfType<LeapDiagnosticAPI>();
		panel.Until(() => api.Connected, "connected");
		// No device with id 7 was plugged, so the reply concerns a device the panel never asked
		// about.
		api.SendCommand(new LeapDiagnosticAPI.CommandWithPayload(LeapDiagnosticAPI.CommandMethod.GetDeviceInfo, new LeapDiagnosticAPI.CommandWithPayload.Payload { device_id = 7 }));
		bool? accepted = null;
		api.GetEulaStatus(value => accepted = value);
		panel.Until(() => accepted == false, "the next reply handled");
	}

	[Fact]
	public void DiagnosticApiRetriesASocketThatRefusedItUntilItAnswers()
	{
		var config = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Ultraleap\\HandTracker\\hand_tracker_config.json";
		File.WriteAllText(config, "{\"broadcast_server_port\": \"1025\"}");
		var socketApi = new TrackingService.Service(1025);
		try
		{
			using var panel = new Panel(Panel.LMC2);
			panel.Until(() => Object.FindObjectOfType<Leap.Unity.LeapServiceProvider>().GetLeapController().IsServiceConnected, "service connected");
			// One extra frame gives the API a chance to try the socket before asserting that it is
			// still unconnected.
			EngineHost.Frame();
			var api = Object.FindObjectOfType<LeapDiagnosticAPI>();
			Assert.False(api.Connected);
			socketApi.Start();
			bool? accepted = null;
			api.GetEulaStatus(value => accepted = value);
			panel.Until(() => accepted == false, "a reply once the socket answers");
		}
		finally
		{
			// These cleanups sit outside Panel's disposal, so finally runs them even when a wait
			// fails.
			socketApi.Stop();
			File.Delete(config);
		}
	}
}
