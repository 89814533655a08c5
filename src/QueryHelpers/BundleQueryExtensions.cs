using System;
using System.Linq;
using EVVEVAN.Common.LinqToMU.Models;

namespace EVVEVAN.Common.LinqToMU.QueryHelpers {
    /// <summary>
    /// Marker methods that give typed access to bundle data inside query expressions; calling them
    /// outside a query throws NotImplementedException.
    /// </summary>
    public static class BundleQueryExtensions {

        /// <summary>
        /// Use to get objects you know you should have, but Silverlight doesn't expose it.  It returns type Relation
        /// from MU.  This ensures you have a typed pointer to the object and not an anonymous type
        /// </summary>
        /// <param name="o">In linq this is the the object the this extension extends</param>
        /// <returns></returns>
        public static Relation _Relations(this Bundle bun) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Use to get objects you know you should have, but Silverlight doesn't expose it.  It returns type Asset
        /// from MU.  This ensures you have a typed pointer to the object and not an anonymous type
        /// </summary>
        /// <param name="o">In linq this is the the object the this extension extends</param>
        /// <returns></returns>
        public static Asset _Assets(this Bundle bun) {
            throw new NotImplementedException();
        }

    }

}
