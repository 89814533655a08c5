/*
 * Bundle and channel classifications; the Tv and Radio channel members carry StringValue attribute
 * text, while Unspecified carries none.
 */
using EVVEVAN.Common.LinqToMU.Helpers;
using EVVEVAN.Common.LinqToMU.QueryHelpers;

namespace EVVEVAN.Common.LinqToMU.Models
{
    public enum BundleType
    {
        Series,
        Channel,
        Spots
    };

    public enum ChannelType
    {
        Unspecified,
        [StringValue("TV")]
        Tv,
        [StringValue("RADIO")]
        Radio
    };
}
