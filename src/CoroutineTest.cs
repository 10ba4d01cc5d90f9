/*
 * Runs a System.Timers.Timer that logs its interval on each tick, alternates that interval between
 * one and two seconds, and stops it when the application quits.
 */
using System.Threading;
using UnityEngine;

public class CoroutineTest : MonoBehaviour
{
    private const float Trueshold = 1;
    private System.Timers.Timer nativeTimer;
    // Use this for initialization
    void Start () {
        nativeTimer = new System.Timers.Timer(1000);
        // Elapsed fires on a thread-pool thread, not on Unity's main thread, since no
        // synchronizing object is set.
        nativeTimer.Elapsed += (sender, e) =>
        {
            Debug.Log("NativeTimer.Interval = " + nativeTimer.Interval);
            if (nativeTimer.Interval == 2000)
            {
                nativeTimer.Interval = 1000;
            }
            else
            {
                nativeTimer.Interval = 2000;
            }
        };
        nativeTimer.Enabled = true;
        nativeTimer.AutoReset = true;
    }

    private double _updateTimer;
    private double _coroutineUpdateTimer;

    private void OnApplicationQuit()
    {
        Debug.Log("quit");
        // Disabling stops further ticks before the reference is dropped.
        nativeTimer.Enabled = false;
        nativeTimer = null;
    }

    private void OnDestroy()
    {
        // A scene change destroys this object without quitting; the timer must not outlive it.
        if (nativeTimer != null)
            nativeTimer.Dispose();
    }
}
