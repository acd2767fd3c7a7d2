/*
 * Command-line tool driven by its first argument. OXR1 or OXR0 writes 1 or 0 into the first OpenXR
 * implicit API layer value whose name contains the hand-tracking substring. RESTARTSERVICE,
 * STARTSERVICE or STOPSERVICE drive the tracking service. With no argument, a missing key or no
 * matching value, the run ends silently; service failures go to standard error with exit code 1.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;

namespace OXR_Configurator
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                return;
            }

            // The OpenXR loader reads each value name under this key as the path of a layer
            // manifest; a DWORD of 0 enables that layer and any other number disables it.
            if (args[0] == "OXR1" || args[0] == "OXR0")
            {
                string RegKeyLoc = "SOFTWARE\\Khronos\\OpenXR\\1\\ApiLayers\\Implicit";
                string Substr = "UltraleapHandTracking";

                Microsoft.Win32.RegistryKey RegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(RegKeyLoc, true);
                if (RegKey == null)
                {
                    return;
                }

                string RegValName = "";

                for (int i = 0; i < RegKey.GetValueNames().Length; i++)
                {
                    if (RegKey.GetValueNames()[i].Contains(Substr))
                    {
                        RegValName = RegKey.GetValueNames()[i];
                        break;
                    }
                }

                if (RegValName == "")
                {
                    RegKey.Close();
                    return;
                }

                // Substring(3) drops the OXR prefix, so OXR1 stores 1 and OXR0 stores 0; passing
                // an int makes the stored value a DWORD.
                RegKey.SetValue(RegValName, Convert.ToInt32(args[0].Substring(3)));
                RegKey.Close();
            }
            else
            {
                try
                {
                    ServiceController serviceController = new ServiceController("UltraleapTracking");

                    if (args[0] == "RESTARTSERVICE")
                    {
                        // Start is only issued once Stopped is reached, so a stop still in
                        // progress finishes first; neither wait has a timeout.
                        if (!serviceController.Status.Equals(ServiceControllerStatus.Stopped))
                            serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                        serviceController.Start();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running);
                    }
                    else if (args[0] == "STARTSERVICE")
                    {
                        if (!serviceController.Status.Equals(ServiceControllerStatus.Running))
                            serviceController.Start();
                    }
                    else if (args[0] == "STOPSERVICE")
                    {
                        if (!serviceController.Status.Equals(ServiceControllerStatus.Stopped))
                            serviceController.Stop();
                    }

                    serviceController.Close();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    Environment.ExitCode = 1;
                }
            }
        }
    }
}
