// Stands in for the Windows service manager: services are registered in Mono's registry, HKLM\SYSTEM\CurrentControlSet\Services\<name>.
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private readonly RegistryKey _key;

        public ServiceController(string name)
        {
            _key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name, true);
            if (_key?.GetValue("ImagePath") == null)
                throw new InvalidOperationException("Service " + name + " was not found.");
        }

        public ServiceControllerStatus Status => Running() != null ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

        public void Start()
        {
            string cmd = ((string)_key.GetValue("ImagePath")).Trim();
            int sp = cmd.IndexOf(' ');
            string file = sp < 0 ? cmd : cmd.Substring(0, sp), args = sp < 0 ? "" : cmd.Substring(sp + 1);
            if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
            {
                args = cmd;
                file = "mono";
            }
            _key.SetValue("ProcessId", Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }).Id);
        }

        /// <summary>
        /// Kills the recorded process outright, unlike Windows, where the service manager sends the
        /// service a stop request that the service handles itself.
        /// </summary>
        public void Stop() => Running()?.Kill();

        public void WaitForStatus(ServiceControllerStatus status)
        {
            while (Status != status)
                Thread.Sleep(100);
        }

        public void Close() => _key.Close();

        private Process Running()
        {
            try
            {
                var p = Process.GetProcessById((int)_key.GetValue("ProcessId", 0));
                return p.HasExited ? null : p;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
