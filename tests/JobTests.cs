// One test for each job of the scripts, through the scene as examples/Play builds it.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

public class JobTests
{
    /// <summary>
    /// Three zero joint angles; Play.Post appends distance, vacuum and timestamp, so each packet
    /// holds six floats, or 24 bytes.
    /// </summary>
    static readonly float[] rest = new float[3];

    [Fact]
    public void UdpLinkAnswersEachPacketSendsEverySecondWhenSilentAndStopsWhenDisabled()
    {
        using (var play = new Play())
        {
            // Send posts to port 5005 and skips answers until one echoes the timestamp in its
            // fifth double. Five doubles make a 40-byte answer.
            double[] answer = play.Send(rest, 0, 0, 1001);
            Assert.Equal(5, answer.Length);
            Assert.Equal(1001, answer[4]);

            // Drains the packets queued during 150 frames, so the next Receive sees a packet sent
            // after this point rather than an old one.
            play.Frames(150);
            while (play.controller.Available > 0)
            {
                play.Receive();
            }
            // The first call only lines up with a send, since the wait after draining is part of
            // an interval. The second measures a whole interval: one second is 50 frames of 0.02
            // s, and 49 to 51 allows for where the packet falls.
            FramesToNextPacket(play);
            Assert.InRange(FramesToNextPacket(play), 49, 51);

            // Post sends to port 5005 by default, which no longer listens. Receive then fails with
            // a SocketException once the 1000 ms ReceiveTimeout set in Play has passed.
            play.Do("toggle UdpEnable off", "type UdpReceivePort 5015");
            play.Post(rest, 0, 0, 1002);
            play.Frames(100);
            Assert.Throws<SocketException>(() => play.Receive());

            play.Do("toggle UdpEnable on");
            // Turning the link back on makes it listen on the new port 5015, which now echoes the
            // timestamp.
            play.Post(rest, 0, 0, 1003, 5015);
            Assert.Equal(1003, play.Receive()[4]);
        }
    }

    // Silent, the link sends one packet a second
    static int FramesToNextPacket(Play play)
    {
        int frames = 0;
        // The cap of 200 frames ends the loop when nothing arrives. The Receive after it then
        // times out and fails the test, rather than returning a count.
        for (; play.controller.Available == 0 && frames < 200; frames++)
        {
            play.Frames(1);
        }
        play.Receive();
        return frames;
    }

    [Fact]
    public void TcpLinkSendsEveryIntervalShowsWhatItGetsAndRestartsOnNewPorts()
    {
        using (var play = new Play())
        {
            // Two links: the test reads what the scene sends on 55001 and writes to the scene on
            // 55000.
            using (var reader = new TcpClient("127.0.0.1", 55001))
            using (var writer = new TcpClient("127.0.0.1", 55000))
            {
                // Ten 20-byte messages must take at least 250 ms, so the sends are spaced out, and
                // at most 2000 ms, so they keep coming.
                Assert.InRange(ReadTenTimes(reader), 250, 2000);
                // Floats gives 20 bytes, one message of five floats.
                writer.GetStream().Write(Floats(1.5f, 2, 3, 4, 5), 0, 20);
                WaitForScreen(play, "TCP received: 1.5, 2, 3, 4, 5");
                Assert.Contains("TCP received: 1.5, 2, 3, 4, 5", play.Screen);

                // A message may come in pieces
                byte[] message = Floats(6, 7, 8, 9, 10);
                // First the two floats in bytes 0 to 7, then after a pause the other 12 bytes. The
                // pause makes the pieces likely to arrive apart, so the scene must put them back
                // together.
                writer.GetStream().Write(message, 0, 8);
                Thread.Sleep(100);
                writer.GetStream().Write(message, 8, 12);
                WaitForScreen(play, "TCP received: 6, 7, 8, 9, 10");
                Assert.Contains("TCP received: 6, 7, 8, 9, 10", play.Screen);
            }
            // The client left: its thread ends rather than reading nothing forever
            Thread.Sleep(200);
            Assert.Contains("Receive client disconnected.", play.Log);

            // With the link off, nothing listens on 55001, so a connect there is refused. The new
            // port and interval take effect when the link is turned back on.
            play.Do("toggle TcpEnable off", "type TcpSendPort 55011", "type TcpInterval 100");
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", 55001));
            play.Do("toggle TcpEnable on");
            using (var reader = new TcpClient("127.0.0.1", 55011))
            {
                // At 100 ms an interval, the first message may come almost at once, so ten
                // messages span about nine intervals, or 900 ms; hence a floor of 850.
                Assert.InRange(ReadTenTimes(reader), 850, 3000);
            }
        }
    }

    // The receive thread sets the values; waits up to 2 s for the screen to show them
    static void WaitForScreen(Play play, string text)
    {
        // 100 tries of 20 ms make the 2 s limit. Timing out is not a failure here; the Assert
        // after the call reports it.
        for (int i = 0; i < 100 && !play.Screen.Contains(text); i++)
        {
            Thread.Sleep(20);
        }
    }

    // Reads five floats ten times; how long it took, in ms
    static long ReadTenTimes(TcpClient client)
    {
        var buffer = new byte[20];
        // A stalled stream makes Read throw after 2 s rather than hang the test.
        client.GetStream().ReadTimeout = 2000;
        Stopwatch clock = Stopwatch.StartNew();
        for (int i = 0; i < 10; i++)
        {
            // Read may return fewer bytes than asked for, so it is called until the 20 bytes of
            // one message are in.
            for (int read = 0; read < 20; read += client.GetStream().Read(buffer, read, 20 - read)) { }
        }
        return clock.ElapsedMilliseconds;
    }

    static byte[] Floats(params float[] values)
    {
        var bytes = new byte[values.Length * 4];
        // BlockCopy copies the floats' raw bytes in the machine's byte order.
        Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
        return bytes;
    }

    [Fact]
    public void JointsTurnByTheChangeOfTheirAngles()
    {
        using (var play = new Play())
        {
            play.Send(new[] { 0.5f, 0.2f, -0.3f }, 0, 0, 1001);
            // Only the first angle changes, from 0.5 to 1 rad; the screen shows the total. 1 rad
            // is 57.30°, 0.2 rad is 11.46°, and -0.3 rad is -17.19°, which eulerAngles' +360 and
            // %360 turn into 342.81.
            play.Send(new[] { 1f, 0.2f, -0.3f }, 0, 0, 1002);
            Assert.Contains("Joint angles: (0.00, 57.30, 0.00) (11.46, 0.00, 0.00) (342.81, 0.00, 0.00)", play.Screen);
        }
    }

    [Fact]
    public void AngleReadoutShowsTheAnglesEachSecond()
    {
        using (var play = new Play())
        {
            play.Send(new[] { 0.5f, 0.2f, -0.333f }, 0, 0, 1001);
            play.Frames(50);
            // After 50 frames, or a second, the readout shows -0.333 rounded to two places.
            Assert.Contains("Angles: [0.5, 0.2, -0.33]", play.Screen);
        }
    }

    [Fact]
    public void CupReadoutFollowsTheJoints()
    {
        using (var play = new Play())
        {
            play.Frames(60);
            Assert.Contains("CupPosition: [50, 0, 8]", play.Screen);
            // Turning the first joint by π/4 moves the cup from 50 cm on x to 50·cos 45° ≈ 35.36
            // and -50·sin 45° ≈ -35.36, shown rounded.
            play.Send(new[] { (float)Math.PI / 4, 0, 0 }, 0, 0, 1001);
            play.Frames(5);
            Assert.Contains("CupPosition: [35, -35, 8]", play.Screen);
        }
    }

    [Fact]
    public void ClickOnTheSpawnAreaSpawnsAnObjectOfTheSizeInTheFields()
    {
        using (var play = new Play())
        {
            // 30 and 4 entered in the fields become a scale of 0.30 and 0.04, one hundredth of the
            // entered numbers.
            play.Do("type Diameter 30", "type Height 4", "click 960 540");
            Assert.Contains("Preview: at (-2.40, -0.28, -1.70), size (0.30, 0.04, 0.30)", play.Screen);
            Assert.Contains("Object at (-2.40, -0.28, -1.70), size (0.30, 0.04, 0.30)", play.Screen);
        }
    }

    [Fact]
    public void PresetsAreSavedChosenAndDeleted()
    {
        using (var play = new Play())
        {
            play.Do("type Diameter 30", "type SettingName small", "press Save", "type Diameter 60", "type SettingName big", "press Save");
            // The names are listed sorted, and index 0 is selected.
            Assert.Contains("Settings: 0 of [big, small]", play.Screen);
            // Index 1 is small, so its diameter of 30 is shown and applied to the spawner as 0.3.
            play.Do("select 1");
            Assert.Contains("Diameter: 30", play.Screen);
            Assert.Equal(0.3f, play.scene.spawner.scale.x);
            play.Do("press Delete");
            Assert.Contains("Settings: 0 of [big]", play.Screen);
        }
    }

    [Fact]
    public void ClearDestroysEveryObjectAndDetectionForgetsThem()
    {
        using (var play = new Play())
        {
            play.Do("click 960 540");
            // The frame after the click lets detection register the new object.
            play.Frames(1);
            Assert.Single(play.scene.detection.Objects);
            play.Do("press Clear");
            Assert.Empty(play.Objects);
            Assert.Empty(play.scene.detection.Objects);
        }
    }

    [Fact]
    public void DetectionSendsThePlaceAndAreaOfAnObjectInItsArea()
    {
        using (var play = new Play())
        {
            // Vacuum 1 with no object: the first three values, place and area, are zero.
            Assert.Equal(new double[] { 0, 0, 0 }, play.Send(rest, 0, 1, 1001).Take(3));
            play.Do("click 960 540");
            play.Frames(2);
            double[] answer = play.Send(rest, 0, 1, 1002);
            Assert.Equal(50, answer[0], 3);
            Assert.Equal(0, answer[1], 3);
            // The default diameter of 50 gives a radius of 25, so an area of π·25² ≈ 1963.50.
            Assert.Equal(Math.PI * 25 * 25, answer[2], 2);
            play.Frames(50);
            Assert.Contains("ObjectPosition: [50, 0]", play.Screen);
            // Moved out of the area, short of the despawn zone
            play.Send(rest, 90, 1, 1003);
            play.Frames(1);
            Assert.Equal(new double[] { 0, 0, 0 }, play.Send(rest, 90, 1, 1004).Take(3));
        }
    }

    [Fact]
    public void ConveyorMovesObjectsByTheDistanceReceived()
    {
        using (var play = new Play())
        {
            play.Send(rest, 0, 1, 1001);
            play.Do("click 960 540");
            play.Send(rest, 10, 1, 1002);
            play.Send(rest, 20, 1, 1003);
            // Sent distances 0, 10 and 20 move the object 20 cm in all, from -2.40 to -2.20, not
            // 30. The distance is a running position whose changes move objects.
            Assert.Contains("Object at (-2.20, -0.28, -1.70)", play.Screen);
            // With no new distance, the object stays where it is.
            play.Frames(200);
            Assert.Contains("Object at (-2.20, -0.28, -1.70)", play.Screen);
        }
    }

    [Fact]
    public void DespawnZoneDestroysTheObjectWithItsParent()
    {
        using (var play = new Play())
        {
            play.Send(rest, 0, 1, 1001);
            play.Do("click 960 540");
            UnityEngine.GameObject root = play.Objects[0].transform.parent.gameObject;
            // Distance 120 reaches the despawn zone, which destroys the object together with its
            // parent.
            play.Send(rest, 120, 1, 1002);
            play.Frames(1);
            Assert.True(root == null);
            Assert.Empty(play.Objects);
            Assert.Empty(play.scene.detection.Objects);
        }
    }

    [Fact]
    public void SuctionCupHoldsACoveringObjectUntilTheVacuumSettingReaches05()
    {
        using (var play = new Play())
        {
            play.Do("click 960 540");
            play.Frames(1);
            Assert.Contains("VacuumSensor: [-0.25]", play.Screen);
            // Send reads the answer before running the frame for its packet, so the second Send is
            // needed to see the sensor after the first packet applied 0.49.
            play.Send(new[] { (float)Math.PI / 4, 0, 0 }, 0, 0.49f, 1001);
            Assert.Equal(-0.25, play.Send(new[] { (float)Math.PI / 4, 0, 0 }, 0, 0.49f, 1002)[3]);
            // A held object moves with the cup, so their x agree to three places.
            Assert.Equal(play.scene.cup.position.x, play.Objects[0].transform.position.x, 3);
            Assert.Contains("VacuumSetting: True", play.Screen);

            // Vacuum 0.5 lets the object go, and the sensor returns to 0.
            play.Send(rest, 0, 0.5f, 1003);
            Assert.Contains("VacuumSensor: [0]", play.Screen);
            Assert.Contains("VacuumSetting: False", play.Screen);
            Assert.Equal(0, play.Send(rest, 0, 0.5f, 1004)[3]);
        }
    }

    [Fact]
    public void CamerasSwitchByKeysAndButtons()
    {
        using (var play = new Play())
        {
            play.Do("key Alpha2");
            Assert.StartsWith("Orthographic camera", play.Screen);
            // Removing \r lets "button\n" match on any line ending, so Camera1 is shown without
            // the "(not interactable)" mark.
            Assert.Contains("Camera1: button\n", play.Screen.Replace("\r", ""));
            Assert.Contains("Camera2: button (not interactable)", play.Screen);
            play.Do("press Camera1");
            Assert.StartsWith("Perspective camera", play.Screen);
            // Keypad2 chooses the same camera as Alpha2.
            play.Do("key Keypad2");
            Assert.StartsWith("Orthographic camera", play.Screen);
        }
    }

    [Fact]
    public void MouseWheelZoomsTheActiveCamera()
    {
        using (var play = new Play())
        {
            play.Do("scroll 0.5");
            // Half a unit of wheel takes the field of view from 60 to 55, 10 degrees a unit.
            Assert.StartsWith("Perspective camera: field of view 55", play.Screen);
        }
    }
}
