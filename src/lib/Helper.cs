using System;
using System.ComponentModel;
using System.Reflection;

namespace PeltaZo.IoT.Hue.lib {
    /// <summary>
    /// Error output and the extension methods the devices use.
    /// </summary>
    public static class Helper {
        public static void WriteError(string message) {
            Console.Error.WriteLine(message);
        }

        /// <summary>
        /// Turns a bridge type name into the spelling of the Types enums, for example
        /// "Dimmable light" into "Dimmablelight".
        /// </summary>
        public static string ToEnumString(this string value) {
            string name = value.Replace(" ", "");
            return name.Substring(0, 1).ToUpper() + name.Substring(1).ToLower();
        }

        /// <summary>
        /// The value's [Description] text, else its name.
        /// </summary>
        public static string GetEnumDescription(this Enum value) {
            var attribute = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }

        public static bool HasInterface(this Type type, string name) {
            return type.GetInterface(name) != null;
        }
    }
}
