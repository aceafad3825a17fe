// The program's start: does the engine's part (loads the scene, runs the frame loop in real time) and takes typed commands on standard input.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// Runs the game without a window: Main loads the scene, a background thread queues each line of
/// standard input, and the main loop steps the engine in fixed thirtieth-second frames paced to the
/// wall clock. Each frame takes at most one command, and only once the delay returned by the
/// previous command has passed. When input ends, the loop stops once the queue is empty.
/// </summary>
public static class Program
{
    const float Frame = 1f / 30f;

    public static int Main(string[] args)
    {
        string data = Environment.GetEnvironmentVariable("GAME_DATA") ?? Path.Combine(Environment.CurrentDirectory, "player-data");
        Directory.CreateDirectory(data);
        Application.SetPersistentDataPath(data);
        Scene.Load();

        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        var clock = Stopwatch.StartNew();
        double next = 0, resume = 0;
        while (!EngineLoop.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            if (now >= resume)
            {
                string line;
                if (lines.TryTake(out line))
                {
                    try { resume = now + Commands.Run(line); }
                    catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
                }
                else if (lines.IsCompleted) break;
            }
            EngineLoop.Step(Frame);
            // The deadline grows by whole frames from zero, so after a slow frame the next sleeps
            // are shorter and the pace does not drift.
            next += Frame;
            double sleep = next - clock.Elapsed.TotalSeconds;
            if (sleep > 0) Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
        return 0;
    }
}
