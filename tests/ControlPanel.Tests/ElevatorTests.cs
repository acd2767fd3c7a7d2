/*
 * Runs the built Elevator.exe under mono as a child process with one argument, then checks what it
 * changed in the registry and in the running processes. RunElevator is the only way the tests
 * start it. It waits up to a minute and requires exit code 0, so every command must succeed even
 * when it has nothing to do. One test drives OXR1 against the OpenXR implicit-layer key. The other
 * registers TrackingService.exe under a service key, drives the start, stop and restart commands,
 * and tells the service processes apart by the ProcessId value read back from that key. Both tests
 * use machine-wide keys, so test parallelization is off for the assembly, and each removes its
 * keys in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The built Elevator.exe, run as a process as the panel runs it.</summary>
public class ElevatorTests
{
	const string LayersKey = "SOFTWARE\\Khronos\\OpenXR\\1\\ApiLayers\\Implicit";
	const string ServiceKey = "SYSTEM\\CurrentControlSet\\Services\\UltraleapTracking";

	static void RunElevator(string argument)
	{
		var elevator = Path.Combine(AppContext.BaseDirectory, "Elevator.exe");
		using var process = Process.Start(new ProcessStartInfo("mono", $"\"{elevator}\" {argument}") { UseShellExecute = false });
		// A run still going after 60 s fails the test here, before its exit code is read.
		Assert.True(process.WaitForExit(60000));
		Assert.Equal(0, process.ExitCode);
	}

	[Fact]
	public void Oxr1SetsTheRegisteredLayerValueAndAMissingKeyIsLeftAlone()
	{
		Registry.LocalMachine.DeleteSubKeyTree(LayersKey, false);
		RunElevator("OXR1");
		// With no layer key, OXR1 must exit 0 without creating the key.
		Assert.Null(Registry.LocalMachine.OpenSubKey(LayersKey));

		using (var key = Registry.LocalMachine.CreateSubKey(LayersKey))
		{
			key.SetValue("/usr/share/openxr/UltraleapHandTracking.json", 0, RegistryValueKind.DWord);
		}
		try
		{
			RunElevator("OXR1");
			using var key = Registry.LocalMachine.OpenSubKey(LayersKey);
			Assert.Equal(1, (int)key.GetValue("/usr/share/openxr/UltraleapHandTracking.json"));
		}
		finally
		{
			Registry.LocalMachine.DeleteSubKeyTree(LayersKey, false);
		}
	}

	[Fact]
	public void ServiceCommandsStartStopAndRestartTheRegisteredService()
	{
		using (var key = Registry.LocalMachine.CreateSubKey(ServiceKey))
		{
			key.SetValue("ImagePath", Path.Combine(AppContext.BaseDirectory, "TrackingService.exe") + " --port 18024");
		}
		try
		{
			RunElevator("STARTSERVICE");
			int first = ServiceProcessId();
			Assert.True(Running(first));
			RunElevator("STOPSERVICE");
			// The stopped process is polled for up to 10 s rather than checked once.
			Until(() => !Running(first));
			RunElevator("RESTARTSERVICE");
			int second = ServiceProcessId();
			Assert.NotEqual(first, second);
			Assert.True(Running(second));
		}
		finally
		{
			// Stopping again in finally keeps a service process from outliving a failed test.
			RunElevator("STOPSERVICE");
			Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
		}
	}

	static int ServiceProcessId()
	{
		using var key = Registry.LocalMachine.OpenSubKey(ServiceKey);
		// Gives 0 when the key has no ProcessId value.
		return (int)key.GetValue("ProcessId", 0);
	}

	static bool Running(int id)
	{
		try
		{
			return !Process.GetProcessById(id).HasExited;
		}
		catch (ArgumentException)
		{
			// GetProcessById throws ArgumentException when no process has that id, which counts as
			// not running.
			return false;
		}
	}

	static void Until(Func<bool> condition)
	{
		var watch = Stopwatch.StartNew();
		// Checks every 50 ms until the condition holds or 10 s pass; the final assert checks once
		// more, so a condition that turns true at the deadline still passes.
		while (!condition() && watch.ElapsedMilliseconds < 10000)
		{
			System.Threading.Thread.Sleep(50);
		}
		Assert.True(condition());
	}
}
