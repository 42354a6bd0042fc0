// Stand-in for the LEGO EV3 brick (SmallBasicEV3Extension), a device that is not here: each command
// prints one line instead of moving a motor or playing a note, and the sensors read the values listed
// in the text file that the environment variable EV3_SENSORS names, one line per port and mode:
// PORT MODE VALUE VALUE ...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SmallBasic.Library;

namespace SmallBasicEV3Extension {
    public static class Sensor {
        private static readonly Dictionary<string, Queue<string>> readings = Load(Environment.GetEnvironmentVariable("EV3_SENSORS"));
        private static readonly Dictionary<string, string> modes = new Dictionary<string, string>();

        private static Dictionary<string, Queue<string>> Load(string file) {
            var result = new Dictionary<string, Queue<string>>();
            foreach (string line in File.ReadAllLines(file)) {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 2) {
                    result[words[0] + " " + words[1]] = new Queue<string>(words.Skip(2));
                }
            }
            return result;
        }

        public static void SetMode(Primitive port, Primitive mode) {
            modes[port.ToString()] = mode.ToString();
            Log.Command("Sensor.SetMode", port, mode);
        }

        /// <summary>The next value listed for the port in its current mode (0 until SetMode); the last one repeats.</summary>
        public static Primitive ReadPercent(Primitive port) {
            Queue<string> values = readings[port.ToString() + " " + (modes.TryGetValue(port.ToString(), out string mode) ? mode : "0")];
            return values.Count > 1 ? values.Dequeue() : values.Peek();
        }

        public static Primitive ReadRawValue(Primitive port, Primitive index) => ReadPercent(port);
    }

    /// <summary>
    /// Motors are letters. One that StartPower set going runs until Stop, and each GetCount of it first
    /// adds its power to its count: one step of this stand-in's clock.
    /// </summary>
    public static class Motor {
        private static readonly Dictionary<char, Primitive> running = new Dictionary<char, Primitive>();
        private static readonly Dictionary<char, Primitive> counts = new Dictionary<char, Primitive>();

        public static void StartPower(Primitive ports, Primitive power) {
            foreach (char motor in ports.ToString()) {
                running[motor] = power;
            }
            Log.Command("Motor.StartPower", ports, power);
        }

        public static void Stop(Primitive ports, Primitive brake) {
            foreach (char motor in ports.ToString()) {
                running.Remove(motor);
            }
            Log.Command("Motor.Stop", ports, brake);
        }

        public static void ResetCount(Primitive ports) {
            foreach (char motor in ports.ToString()) {
                counts[motor] = 0;
            }
        }

        public static Primitive GetCount(Primitive port) {
            char motor = port.ToString()[0];
            counts.TryGetValue(motor, out Primitive count);
            if (running.TryGetValue(motor, out Primitive power)) {
                counts[motor] = count = count + power;
            }
            return count;
        }

        public static void Move(Primitive port, Primitive speed, Primitive degrees, Primitive brake) =>
            Log.Command("Motor.Move", port, speed, degrees, brake);

        public static void MoveSync(Primitive ports, Primitive speed1, Primitive speed2, Primitive degrees, Primitive brake) =>
            Log.Command("Motor.MoveSync", ports, speed1, speed2, degrees, brake);
    }

    public static class Speaker {
        public static void Note(Primitive volume, Primitive note, Primitive duration) =>
            Log.Command("Speaker.Note", volume, note, duration);

        /// <summary>Would wait for the note to end; no sound plays here.</summary>
        public static void Wait() {
        }
    }

    internal static class Log {
        /// <summary>One line per command: class and member, then its arguments.</summary>
        internal static void Command(string name, params Primitive[] arguments) =>
            Console.WriteLine(name + " " + string.Join(" ", arguments));
    }
}
