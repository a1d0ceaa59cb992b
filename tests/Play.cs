// Starts the scene of examples/Play for one test, plays the controller over UDP on 127.0.0.1,
// records what the scripts log, and quits the scene at the end of the test, even when it fails.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Play : IDisposable
{
    /// <summary>
    /// Ports, the console and the presets file are shared, so tests must not run side by side.
    /// </summary>
    public readonly Scene scene;
    public readonly UdpClient controller = new UdpClient(5006);
    readonly StringWriter log = new StringWriter();

    public Play(bool keepPresets = false)
    {
        if (!keepPresets)
        {
            // Deleted before the scene starts, so presets from an earlier test are not loaded.
            File.Delete("PlayerPrefs.txt");
        }
        // Redirected before the scene starts, so Log also captures what it logs on start.
        Console.SetOut(log);
        // A packet that gets no answer throws a SocketException after 1 s instead of hanging the
        // test.
        controller.Client.ReceiveTimeout = 1000;
        scene = new Scene();
        scene.Frame();
    }

    public string Log => log.ToString();

    public string Screen => scene.Show();

    public GameObject[] Objects => GameObject.FindGameObjectsWithTag("Object");

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            scene.Frame();
        }
    }

    // Each command, then a frame, as the start runs them
    public void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            scene.Command(command);
            scene.Frame();
        }
    }

    // Joint angles, conveyor distance, vacuum setting and timestamp (1000 or more, unlike the scene's own)
    public void Post(float[] angles, float distance, float vacuum, float timestamp, int port = 5005)
    {
        byte[] packet = angles.Concat(new[] { distance, vacuum, timestamp }).SelectMany(BitConverter.GetBytes).ToArray();
        controller.Send(packet, packet.Length, "127.0.0.1", port);
    }

    public double[] Receive()
    {
        IPEndPoint from = null;
        byte[] bytes = controller.Receive(ref from);
        // The answer is made of 8-byte doubles.
        double[] values = new double[bytes.Length / sizeof(double)];
        Buffer.BlockCopy(bytes, 0, values, 0, bytes.Length);
        return values;
    }

    // The answer to the packet, then a frame that reads it
    public double[] Send(float[] angles, float distance, float vacuum, float timestamp)
    {
        Post(angles, distance, vacuum, timestamp);
        double[] answer = Receive();
        // Skips the packets the link sends each second until the answer to this packet comes.
        while (answer[4] != timestamp)
        {
            answer = Receive();
        }
        scene.Frame();
        return answer;
    }

    public void Dispose()
    {
        scene.Dispose();
        controller.Close();
    }
}
