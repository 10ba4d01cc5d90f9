/*
 * The start: builds the scene, runs the engine stand-in's player loop in real time and acts on one
 * typed command a line at the start of the next frame. End of input quits.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scene.Build();
        PlayerLoop.Start();

        // null marks the end of input.
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        new Thread(() =>
        {
            string line;
            do
                lines.Enqueue(line = Console.ReadLine());
            while (line != null);
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            while (lines.TryDequeue(out string line))
            {
                if (line == null)
                {
                    PlayerLoop.Quit();
                    return;
                }
                Console.Write(Scene.Run(line));
            }
            Thread.Sleep(10);
            double now = clock.Elapsed.TotalSeconds;
            PlayerLoop.Frame((float)(now - last));
            last = now;
        }
    }
}
