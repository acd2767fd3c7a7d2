using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ElevatorOpenXRTests
{
	const string LayersKey = "SOFTWARE\\Khronos\\OpenXR\\1\\ApiLayers\\Implicit";

	public static int RunElevator(string argument)
	{
		var elevator = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elevator.exe");
		using var process = Process.Start(new ProcessStartInfo("mono", $"\"{elevator}\" {argument}") { UseShellExecute = false });
		Assert.True(process.WaitForExit(60000));
		return process.ExitCode;
	}

	[Fact]
	public void Oxr1SetsTheRegisteredLayerValueAndAMissingKeyIsLeftAlone()
	{
		Registry.LocalMachine.DeleteSubKeyTree(LayersKey, false);
		Assert.Equal(0, RunElevator("OXR1"));
		Assert.Null(Registry.LocalMachine.OpenSubKey(LayersKey));

		using (var key = Registry.LocalMachine.CreateSubKey(LayersKey))
		{
			key.SetValue("/usr/share/openxr/UltraleapHandTracking.json", 0, RegistryValueKind.DWord);
		}
		try
		{
			Assert.Equal(0, RunElevator("OXR1"));
			using var key = Registry.LocalMachine.OpenSubKey(LayersKey);
			Assert.Equal(1, (int)key.GetValue("/usr/share/openxr/UltraleapHandTracking.json"));
		}
		finally
		{
			Registry.LocalMachine.DeleteSubKeyTree(LayersKey, false);
		}
	}
}
