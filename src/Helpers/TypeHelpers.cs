/*
 * Gets a type's element type: array element, else first generic argument (Dictionary<K,V> gives
 * K), else the type itself.
 */
using System;
using System.Linq;

namespace EVVEVAN.Common.LinqToMU.Helpers {
    public static class TypeHelpers {
        public static Type GetElementType(Type t) {
            if (t.HasElementType) {
                return t.GetElementType();
            }
            else {
                return t.IsGenericType ? t.GetGenericArguments().First() : t;
            }
        }
    }
}
