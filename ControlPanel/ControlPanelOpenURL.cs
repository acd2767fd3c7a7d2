/*
 * Hands a URL or path to Process.Start; the TRACKING_LOG_LOCATION keyword is swapped for a fixed
 * log folder.
 */
using System.Diagnostics;
using UnityEngine;

public class ControlPanelOpenURL : MonoBehaviour
{
    public void OpenURL(string url)
    {
        if(url == "TRACKING_LOG_LOCATION"){
            System.Diagnostics.Process.Start("/var/log/ultraleap");
            return;
        }
        System.Diagnostics.Process.Start(url);
    }

}
