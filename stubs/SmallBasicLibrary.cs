// Replacement for Small Basic's runtime (Microsoft.SmallBasic.Library), which no registry serves:
// only the members that src/_SmallBasicProgram.cs calls, written from those calls.
using System;
using System.Collections.Generic;
using System.Globalization;

#pragma warning disable CS0660, CS0661 // == and != give a Primitive, as Small Basic's comparisons do

namespace Microsoft.SmallBasic.Library {
    /// <summary>
    /// A Small Basic value: a number (decimal), a text or an array. Text that reads as a number
    /// counts as that number; a value never set is an empty array, an empty text and 0.
    /// </summary>
    public struct Primitive {
        private readonly string text;
        private readonly decimal? number;
        private readonly Dictionary<string, Primitive> array;

        private Primitive(string text, decimal? number, Dictionary<string, Primitive> array) {
            this.text = text;
            this.number = number;
            this.array = array;
        }

        public static implicit operator Primitive(string value) => new Primitive(value, null, null);
        public static implicit operator Primitive(int value) => new Primitive(null, value, null);
        public static implicit operator Primitive(double value) => new Primitive(null, (decimal)value, null);
        private static Primitive Number(decimal value) => new Primitive(null, value, null);
        private static Primitive Boolean(bool value) => value ? "True" : "False";

        private decimal? AsNumber => number ?? (decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal parsed) ? parsed : null);
        private decimal Value => AsNumber ?? 0;

        public static Primitive operator +(Primitive a, Primitive b) => Number(a.Value + b.Value);
        public static Primitive operator -(Primitive a, Primitive b) => Number(a.Value - b.Value);
        public static Primitive operator *(Primitive a, Primitive b) => Number(a.Value * b.Value);
        public static Primitive operator /(Primitive a, Primitive b) => Number(a.Value / b.Value);
        public static Primitive operator -(Primitive a) => Number(-a.Value);
        public static Primitive operator <(Primitive a, Primitive b) => Boolean(a.Value < b.Value);
        public static Primitive operator >(Primitive a, Primitive b) => Boolean(a.Value > b.Value);
        public static Primitive operator <=(Primitive a, Primitive b) => Boolean(a.Value <= b.Value);
        public static Primitive operator >=(Primitive a, Primitive b) => Boolean(a.Value >= b.Value);
        public static Primitive operator ==(Primitive a, Primitive b) => Boolean(Same(a, b));
        public static Primitive operator !=(Primitive a, Primitive b) => Boolean(!Same(a, b));

        // Numbers compare by value, anything else as text regardless of case.
        private static bool Same(Primitive a, Primitive b) =>
            a.AsNumber.HasValue && b.AsNumber.HasValue ? a.Value == b.Value : string.Equals(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);

        public static Primitive op_And(Primitive a, Primitive b) => Boolean(ConvertToBoolean(a) && ConvertToBoolean(b));
        public static Primitive op_Or(Primitive a, Primitive b) => Boolean(ConvertToBoolean(a) || ConvertToBoolean(b));
        public static bool ConvertToBoolean(Primitive value) => string.Equals(value.ToString(), "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>Gives back a copy of array with index set to value.</summary>
        public static Primitive SetArrayValue(Primitive value, Primitive array, Primitive index) {
            var items = array.array == null ? new Dictionary<string, Primitive>(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, Primitive>(array.array, StringComparer.OrdinalIgnoreCase);
            items[index.ToString()] = value;
            return new Primitive(null, null, items);
        }

        public static Primitive GetArrayValue(Primitive array, Primitive index) =>
            array.array != null && array.array.TryGetValue(index.ToString(), out Primitive value) ? value : default;

        public override string ToString() => number?.ToString("0.############################", CultureInfo.InvariantCulture) ?? text ?? "";
    }

    public static class Math {
        public static Primitive Abs(Primitive value) => Primitive.ConvertToBoolean(value < 0) ? -value : value;
    }

    public static class TextWindow {
        /// <summary>Waits for a key only while the text window shows; this program never shows it.</summary>
        public static void PauseIfVisible() {
        }
    }
}

namespace Microsoft.SmallBasic.Library.Internal {
    /// <summary>Start and end of a run: no window or timer is kept here, so neither has work to do.</summary>
    public static class SmallBasicApplication {
        public static void BeginProgram() {
        }

        public static void EndProgram() {
        }
    }
}
