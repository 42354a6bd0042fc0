using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class RouteTests {
    /// <summary>Starts the built program with EV3_SENSORS naming a file of these readings; gives back the commands it prints.</summary>
    private static string[] Run(string readings) {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, readings);
        var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Robot.dll")) { RedirectStandardOutput = true };
        start.Environment["EV3_SENSORS"] = file;
        using (Process program = Process.Start(start)) {
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            File.Delete(file);
            return output.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    [Fact]
    public void RouteRunsFromTuneToGrab() {
        string[] commands = Run("4 0 13 13 13 15\n2 0 91 91 91 17\n4 2 6 6 5\n3 0 255 255 100\n");
        string[] expected = {
            "Speaker.Note 5 C4 50", "Speaker.Note 5 E4 50", "Speaker.Note 5 G4 50", "Speaker.Note 5 B4 50",
            "Speaker.Note 5 C5 150", "Speaker.Note 5 C5 70", "Speaker.Note 5 C5 70", "Speaker.Note 5 C5 200",
            // port 4 on black, port 2 on white: the left wheel backs off while the right one advances
            "Motor.StartPower A -23.1", "Motor.StartPower D 23.7",
            "Motor.MoveSync AD 40 40 477.85", "Motor.MoveSync AD -40 40 270 true",
            "Sensor.SetMode 4 2", "Sensor.SetMode 4 0",
            "Speaker.Note 60 B3 300", "Motor.StartPower A 40", "Motor.Stop AD true",
            "Motor.MoveSync AD -40 -40 205.527", "Motor.Move B 100 900 true",
        };
        int found = 0;
        foreach (string command in commands) {
            if (found < expected.Length && command.StartsWith(expected[found])) {
                found++;
            }
        }
        Assert.True(found == expected.Length, "missing or out of order: " + expected[Math.Min(found, expected.Length - 1)] + "\n" + string.Join("\n", commands));
        Assert.Equal("Motor.MoveSync AD 40 -40 405 true", commands.Last());
    }

    [Fact]
    public void BallSearchEndsOnEncoderLimit() {
        string[] commands = Run("4 0 15\n2 0 17\n4 2 5\n3 0 255\n");
        // Steps of 40 a wheel: started 12 times, until the average of both counts reaches 480, past 450.
        Assert.Equal(12, commands.Count(command => command == "Motor.StartPower A 40"));
        // No ball seen ahead: grab_ball_90, with its 5 degree wiggle, not the back-off and grab_ball_45.
        Assert.Contains("Motor.MoveSync AD 40 -40 5 true", commands);
    }
}
