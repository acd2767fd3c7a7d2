/*
 * The start: builds the panel's scene and runs the engine stand-in's player loop until `quit`.
 */
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        EngineHost.Run(ControlPanelScene.Build);
        System.Environment.Exit(0);
    }
}
