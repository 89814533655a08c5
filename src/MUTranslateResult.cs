/*
 * Pairs a query URL with a list of delegates, held in public fields.
 */
using System;
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU
{
    public class MUTranslateResult
    {
        public string Url;
        public List<Delegate> EnumerableMethods;
    }
}
