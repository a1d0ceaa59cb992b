// The rules and error paths that the jobs rest on.
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests
{
    static readonly float[] rest = new float[3];

    [Fact]
    public void ValuesThatAreNoNumberLogTheirErrorAndKeepTheOldValue()
    {
        using (var play = new Play())
        {
            // The links are turned off before their fields are typed into. Each value that is no
            // number logs its own error.
            play.Do("toggle UdpEnable off", "type UdpReceivePort x", "toggle TcpEnable off", "type TcpInterval x", "type Diameter x", "type Height x");
            Assert.Contains("Error: Invalid receive port number.", play.Log);
            Assert.Contains("Error: Invalid interval.", play.Log);
            Assert.Contains("Error: Invalid diameter.", play.Log);
            Assert.Contains("Error: Invalid height.", play.Log);
            // The port stays 5005, and the scale stays at its default of 0.5, 0.05 and 0.5.
            Assert.Equal(5005, play.scene.udp.receivePort);
            Assert.Equal(new Vector3(0.5f, 0.05f, 0.5f), play.scene.spawner.scale);
        }
    }

    [Fact]
    public void PresetNameThatIsEmptyOrTakenIsRefused()
    {
        using (var play = new Play())
        {
            play.Do("press Save", "type SettingName a", "press Save", "type SettingName a", "press Save");
            // The first Save has an empty name and the third a name already taken: exactly two
            // refusals.
            Assert.Equal(2, play.Log.Split('\n').Count(line => line.Contains("Error: Invalid or duplicate settings name.")));
            Assert.Contains("Settings: 0 of [a]", play.Screen);
        }
    }

    [Fact]
    public void PresetsAreReadBackAfterANewStartAndTheFirstIsApplied()
    {
        using (var play = new Play())
        {
            play.Do("type Diameter 30", "type SettingName small", "press Save", "type Diameter 60", "type SettingName big", "press Save");
        }
        // keepPresets leaves PlayerPrefs.txt in place, so the new scene reads both presets back.
        // It applies big, first in sorted order, with its diameter of 60.
        using (var play = new Play(keepPresets: true))
        {
            Assert.Contains("Settings: 0 of [big, small]", play.Screen);
            Assert.Contains("Diameter: 60", play.Screen);
        }
    }

    [Fact]
    public void SuctionCupDoesNotHoldAnObjectSmallerThanItself()
    {
        using (var play = new Play())
        {
            // A diameter of 3 makes the object smaller than the cup, so the sensor never shows
            // -0.25.
            play.Do("type Diameter 3", "click 960 540");
            play.Frames(2);
            Assert.Single(play.Objects);
            Assert.DoesNotContain("[-0.25]", play.Screen);
        }
    }

    [Fact]
    public void NoSpawningOffTheSpawnAreaOrWhileAnObjectIsDetected()
    {
        using (var play = new Play())
        {
            // A click at x 1700 is off the spawn area, so nothing spawns and no preview shows.
            play.Do("click 1700 540");
            Assert.Empty(play.Objects);
            Assert.Contains("Preview: hidden", play.Screen);
            // The second click is refused because the first object is still detected.
            play.Do("type Diameter 10", "click 960 540", "click 1100 540");
            Assert.Single(play.Objects);
        }
    }

    [Fact]
    public void KeysDoNothingWhileAnInputFieldIsSelected()
    {
        using (var play = new Play())
        {
            // Typing leaves the Height field selected, so Alpha2 is ignored. Clicking at 0 0 ends
            // the selection, and the key then works.
            play.Do("type Height 5", "key Alpha2");
            Assert.StartsWith("Perspective camera", play.Screen);
            play.Do("click 0 0", "key Alpha2");
            Assert.StartsWith("Orthographic camera", play.Screen);
        }
    }

    [Fact]
    public void ZoomStaysWithinItsBoundsOnBothKindsOfCamera()
    {
        using (var play = new Play())
        {
            // The field of view stays between 20 and 60, whatever the scroll.
            play.Do("scroll 10");
            Assert.StartsWith("Perspective camera: field of view 20", play.Screen);
            play.Do("scroll -10");
            Assert.StartsWith("Perspective camera: field of view 60", play.Screen);
            play.Do("key Alpha2", "scroll 10");
            // The orthographic size stays between 1 and 5.
            Assert.StartsWith("Orthographic camera: size 1", play.Screen);
            play.Do("scroll -10");
            Assert.StartsWith("Orthographic camera: size 5", play.Screen);
        }
    }

    [Fact]
    public void DestroyedObjectDropsOutOfDetection()
    {
        using (var play = new Play())
        {
            // 80 cm wide, moved 95 cm: in the detection area and the despawn zone at once
            play.Send(rest, 0, 1, 1001);
            play.Do("type Diameter 80", "click 960 540");
            play.Send(rest, 95, 1, 1002);
            // The frame in Send and this one let the despawn zone destroy the object and detection
            // forget it. The next answer then gives zeros.
            play.Frames(1);
            Assert.Empty(play.Objects);
            Assert.Empty(play.scene.detection.Objects);
            Assert.Equal(new double[] { 0, 0, 0 }, play.Send(rest, 95, 1, 1003).Take(3));
        }
    }
}
