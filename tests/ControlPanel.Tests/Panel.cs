using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// A clean world for one test: the tracking-service stand-in on 127.0.0.1 with the given devices,
/// no saved settings, PingTest pointed at this machine, and the start's own scene.
/// </summary>
public sealed class Panel : IDisposable
{
	public readonly TrackingService.Service Service = new TrackingService.Service();

	public Panel(params string[] devices)
	{
		PlayerPrefs.DeleteAll();
		Directory.CreateDirectory(Application.streamingAssetsPath);
		File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "LicensingConfig.json"), "{\"enabled\": true, \"pingAddress\": \"127.0.0.1\"}");
		Service.Start();
		foreach (var device in devices)
		{
			Service.Command("plug " + device);
		}
		Restart();
	}

	/// <summary>Builds the scene anew, as the next run of the panel would, and runs its first frame.</summary>
	public void Restart()
	{
		EngineHost.Reset();
		EngineHost.Load(ControlPanelScene.Build);
		EngineHost.Frame();
	}

	public const string LMC2 = "Leap Motion Controller 2,LP22001,3";

	/// <summary>The line that `show` prints for an object, or null while it is not shown.</summary>
	public string Line(string path)
	{
		return EngineHost.Command("show").Split('\n').FirstOrDefault(line => line == path || line.StartsWith(path + " "));
	}

	/// <summary>Whether the object shows the text; only "[hidden]" is found on a hidden one.</summary>
	public bool Shows(string path, string text)
	{
		var line = Line(path);
		return line != null && line.Contains(text) && (text == "[hidden]" || !line.Contains("[hidden]"));
	}

	/// <summary>Runs frames until the condition holds, failing after the bound.</summary>
	public void Until(Func<bool> condition, string what, int frames = 900)
	{
		for (int i = 0; i < frames && !condition(); i++)
		{
			EngineHost.Frame();
		}
		Assert.True(condition(), "never: " + what);
	}

	/// <summary>Waits until the panel has opened its active device and lets the tracking mode change.</summary>
	public void UntilDeviceChosen()
	{
		Until(() => UnityEngine.Object.FindObjectOfType<Leap.Unity.LeapServiceProvider>().SpecificSerialNumber == "LP22001" && Line("Panel/Mode")?.Contains("[disabled]") == false, "device chosen");
	}

	public void UntilShows(string path, string text) => Until(() => Shows(path, text), path + " " + text);

	public static T Find<T>(string name) where T : Component
	{
		return UnityEngine.Object.FindObjectsOfType<T>().First(component => component.gameObject.name == name);
	}

	public void Do(string command)
	{
		Assert.Equal("", EngineHost.Command(command));
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Service.Stop();
	}
}

/// <summary>Programs of the desktop that a test replaces by a script recording its arguments.</summary>
public static class Fakes
{
	static readonly string Folder = Path.Combine(Path.GetTempPath(), "control-panel-fakes");

	public static string Install(string program)
	{
		Directory.CreateDirectory(Folder);
		var log = Path.Combine(Folder, program + ".log");
		var script = Path.Combine(Folder, program);
		File.Delete(log);
		File.WriteAllText(script, $"#!/bin/sh\necho \"$*\" >> '{log}'\n");
		System.Diagnostics.Process.Start("chmod", $"+x \"{script}\"").WaitForExit();
		var path = Environment.GetEnvironmentVariable("PATH");
		if (!path.StartsWith(Folder + ":"))
		{
			Environment.SetEnvironmentVariable("PATH", Folder + ":" + path);
		}
		return log;
	}

	public static string Calls(string log) => File.Exists(log) ? File.ReadAllText(log) : "";
}
