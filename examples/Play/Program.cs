// examples/Play does the host's part of Unity: it builds the scene, runs 50 frames a second in
// real time and takes the user's commands from standard input, one a frame, until quit.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

public static class Program
{
    public static void Main()
    {
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        using (var scene = new Scene())
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (long frame = 1; ; frame++)
            {
                scene.Frame();
                if (commands.TryTake(out string command) && command.Trim() != "")
                {
                    if (command.Trim() == "quit")
                    {
                        break;
                    }
                    try
                    {
                        scene.Command(command);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
                long wait = frame * 20 - clock.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                }
            }
        }
    }
}
