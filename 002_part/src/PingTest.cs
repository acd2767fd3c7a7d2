/*
 * Pings a fixed address every second. Connected is true when the reply completed within that
 * second.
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
        while (true)
        {
            Ping ping = new Ping("8.8.8.8");
            yield return new WaitForSeconds(1);
            _connected = ping.isDone;
        }
    }
}
