/*
 * Attaches a display string to enum members through StringValueAttribute and reads it back with
 * GetStringValue.
 */
using System;
using System.Linq;

namespace EVVEVAN.Common.LinqToMU.Helpers {
    /// <summary>
    /// Extetion method enum with the type StringValueAttribute to obtain extra string values
    /// </summary>
    public class StringValueAttribute : System.Attribute {

        public readonly string Value;

        public StringValueAttribute(string value) : base() {
            Value = value;
        }
    }


    public static class EnumExtensions {

        
        public static string GetStringValue(this Enum value) {
            Type type = value.GetType();
            // GetName returns null for a value with no named member, such as a cast number, and
            // GetField then throws.
            string name = Enum.GetName(type, value);
            System.Reflection.FieldInfo fieldInfo = type.GetField(name);
            var attribs = fieldInfo.GetCustomAttributes(typeof(StringValueAttribute), false)
                                  .OfType<StringValueAttribute>();
            // Falls back to the member name when the attribute is absent.
            return attribs.Select(x => x.Value).FirstOrDefault() ?? name;
        }

    }
}
