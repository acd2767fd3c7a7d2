/*
 * Hides a configured set of UI objects at startup, then pipes shell commands into a bash process
 * to turn on GNOME shell user extensions and enable one extension.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class DisableLinuxOptions : MonoBehaviour
{
	[SerializeField] private List<GameObject> toDisable = new List<GameObject>();

	private void Start()
	{
		// The objects are deactivated before bash is launched, so they stay hidden even if
		// starting the shell throws.
		for (int i = 0; i < toDisable.Count; i++)
		{
			toDisable[i].SetActive(false);
		}

		try
		{
			ProcessStartInfo info = new("/bin/bash");
			info.WorkingDirectory = "/";
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			using var proc = new Process { StartInfo = info };
			proc.Start();
			proc.StandardInput.WriteLine("gsettings set org.gnome.shell disable-user-extensions false");
			proc.StandardInput.WriteLine("gnome-extensions enable info@ultraleap.com");
			proc.StandardInput.WriteLine("exit");
			proc.StandardInput.Flush();
		}
		catch { }
	}
}
