/*
 * Carries the dotted property path and leaf type that GetPropertyName returns.
 */
using System;

namespace EVVEVAN.Common.LinqToMU.Visitors
{
    public class PropertyVisistorResult
    {
        public string Name;
        public Type Type;
    }
}
