/*
 * Pings the address set in Licensing.Config every second. Connected is true when the reply
 * completed within that second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PingTest : MonoBehaviour
{
    bool _connected;
    
    public bool Connected { get { return _connected; } }

    private IEnumerator Start()
    {
        string address = Licensing.Config.Load().pingAddress;
        while (true)
        {
            Ping ping = new Ping(address);
            yield return new WaitForSeconds(1);
            _connected = ping.isDone;
        }
    }
}
