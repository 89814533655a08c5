/*
 * Declares the contract for a data context: queryable sources of program cards and bundles in
 * several variants, plus direct calls that return schedules, viewing statistics, configuration
 * values and image URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVEVAN.Common.LinqToMU.Helpers;
using EVVEVAN.Common.LinqToMU.Models;

namespace EVVEVAN.Common.LinqToMU
{
    public interface IMUDataContext
    {
        IQueryable<ProgramCard> ProgramCards { get; }
        IQueryable<ProgramCard> ProgramCardsWithoutTotalSize { get; }
        IQueryable<Bundle> Bundles { get; }
        IQueryable<Bundle> BundlesWithoutTotalSize { get; }
        IQueryable<BundleWithProgramCard> BundlesWithLastBroadcast { get; }
        IQueryable<BundleWithProgramCard> BundlesWithLastPrimaryBroadcastWithPublicAsset { get; }
        IQueryable<BundleWithProgramCard> BundlesWithPublicAsset { get; }
        IQueryable<BundleWithProgramCard> BundlesWithLastBroadcastAndWithoutTotalSize { get; }
        IQueryable<BundleWithProgramCard> BundlesWithPublicAssetAndWithoutTotalSize { get; }
        /// <summary>
        /// Schedule has two overloads that differ only in identifying the channel, by source URI or
        /// by a Bundle; both use ScheduleType.Parted unless a caller asks for Merged.
        /// </summary>
        Schedule Schedule(string sourceUri, DateTime date, ScheduleType scheduleType = ScheduleType.Parted);
        Schedule Schedule(Bundle channel, DateTime date, ScheduleType scheduleType = ScheduleType.Parted);
        IEnumerable<ProgramView> MostViewed(DateTime from, DateTime to, int count = 10);
        /// <summary>
        /// Unlike MostViewed, this takes a day span rather than a date range, and may be narrowed
        /// by channel name or channel type; both filters default to null.
        /// </summary>
        IEnumerable<ProgramCard> MostViewedPrograms(int days, int count, string channel = null, ChannelType? channelType = null);
        IEnumerable<ProgramView> RecentlyViewed(int count = 100);
        IEnumerable<ProgramCard> ProgramCardByServiceQueryContext(string serviceQueryContext);
        T Config<T>(string id);
        string ImageUrl(string programCardSlug);
        IList<string> Sites { get; }
    }

    /// <summary>
    /// Schedule accepts one of these two values to pick between its parted and merged forms.
    /// </summary>
    public enum ScheduleType
    {
        Parted,
        Merged
    }
}
