using System;
using EVVEVAN.Common.LinqToMU.Models;

namespace EVVEVAN.Common.LinqToMU.QueryHelpers {
    /// <summary>
    /// Marker methods for use only inside query expressions; calling them directly throws.
    /// </summary>
    public static class MUBaseModelQueryExtensions {

        /// <summary>
        /// Use to get objects you know you should have, but Silverlight doesn't expose it.  It returns type T
        /// From MU with the property named (name).
        /// This ensures you have a typed pointer to the object and not an anonymous type
        /// </summary>
        /// <typeparam name="T">Class Type expected to return</typeparam>
        /// <param name="name">the name of the property to retrieve</param>
        /// <param name="o">In linq this is the the object the this extension extends</param>
        /// <returns></returns>
        public static T _Field<T>(this MUBaseModel o, string name) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Tests for presence of a value inside a query expression.
        /// </summary>
        public static bool Exists(this Object o) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Pattern match on a string inside a query expression.
        /// </summary>
        public static bool Like(this String o, string s) {
            throw new NotImplementedException();
        }

    }

}
