/*
 * Converts DateTime properties to local time in place across an object graph, using reflection.
 * Collections other than strings are entered element by element, and other objects are entered
 * through their public instance properties, recursing into each non-null class-typed value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EVVEVAN.Common.LinqToMU.Models;

namespace EVVEVAN.Common.LinqToMU.Helpers {
    public static class DateHelpers {
        /// <summary>
        /// Sets all DateTimes to local time in object and its children.  Starts in object
        /// </summary>
        /// <param name="o">object to be processed</param>
        public static void LocalizeDateTimesInObject(object o) {
            // o must not be null, since GetType needs an instance; both recursive calls check for
            // null before they descend.
            Type t = o.GetType();
            if (typeof(IEnumerable).IsAssignableFrom(t) && t != typeof(string) ) {
                IEnumerator enumerator = ((IEnumerable)o).GetEnumerator();
                while (enumerator.MoveNext()) {
                    if (enumerator.Current != null) {
                        LocalizeDateTimesInObject(enumerator.Current);
                    }
                }
            } else {
                // Only properties typed exactly DateTime are converted, so DateTime? and other
                // structs are neither changed nor entered.
                IEnumerable<PropertyInfo> properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => (p.PropertyType.IsClass && p.PropertyType != typeof(string)) || p.PropertyType == typeof(DateTime));
                object val;
                foreach (var item in properties) {
                    val = item.GetValue(o, null);
                    if (val != null) {
                        // ToLocalTime treats Unspecified values as UTC and leaves Local ones
                        // unchanged; read-only DateTime properties keep their value.
                        if (val is DateTime && item.CanWrite) {
                            // is DateTime then need to go on parent
                            item.SetValue(o, ((DateTime)val).ToLocalTime(), null);
                        } else if (!(val is DateTime)) {
                            LocalizeDateTimesInObject(item.GetValue(o, null));
                        }
                    }
                }
            }
        }
    }
}
