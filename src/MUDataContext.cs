/*
 * Exposes a remote API as LINQ-queryable sets plus a few direct request methods. The constructor
 * builds a separate MUQueryProvider for each queryable set, all sharing one MURequestClient, and
 * sets each provider's path, search prefixing and total-size behaviour. The Sites list is handed
 * by reference to both ProgramCard providers, so entries added to it later filter URLs built
 * afterwards. The direct methods build a relative URL, call the client's Get, convert the returned
 * dates to local time and return the data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EVVEVAN.Common.LinqToMU.Helpers;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Common.LinqToMU.Visitors;
using ServiceStack.Text;

namespace EVVEVAN.Common.LinqToMU
{
    public class MUDataContext : IMUDataContext
    {
        /// <summary>
        /// Shared by every provider built in the constructor and by the direct request methods
        /// below.
        /// </summary>
        private readonly MURequestClient _client;

        /// <summary>
        /// Has no path, so its provider names the resource after the element type, lower-cased,
        /// giving "programcard?...".
        /// </summary>
        public IQueryable<ProgramCard> ProgramCards { get; private set; }
        /// <summary>
        /// Its provider passes the skip flag to the client, and TotalResultCount throws on this set
        /// and on its root query.
        /// </summary>
        public IQueryable<ProgramCard> ProgramCardsWithoutTotalSize { get; private set; }
        public IQueryable<Bundle> Bundles { get; private set; }
        public IQueryable<Bundle> BundlesWithoutTotalSize { get; private set; }

        /// <summary>
        /// These sets read fixed view paths instead of a resource named after the element type.
        /// </summary>
        public IQueryable<BundleWithProgramCard> BundlesWithLastBroadcast { get; private set; }
        public IQueryable<BundleWithProgramCard> BundlesWithLastPrimaryBroadcastWithPublicAsset { get; private set; }
        public IQueryable<BundleWithProgramCard> BundlesWithPublicAsset { get; private set; }
        public IQueryable<BundleWithProgramCard> BundlesWithLastBroadcastAndWithoutTotalSize { get; private set; }
        public IQueryable<BundleWithProgramCard> BundlesWithPublicAssetAndWithoutTotalSize { get; private set; }
        

        /// <summary>
        /// The ProgramCard providers hold this same list instance rather than a copy, so adding a
        /// site adds a Site filter to their later requests; the Bundle providers never receive it.
        /// </summary>
        public IList<string> Sites { get; private set; }

        /// <summary>
        /// Trailing slashes are removed from apiRoot before it reaches the client.
        /// </summary>
        public MUDataContext(string apiRoot)
            : this(new MURequestClient(apiRoot.TrimEnd('/')))
        {
        }

        public MUDataContext(MURequestClient client)
        {
            _client = client;
            Sites = new List<string>();

            ProgramCards = new MUQueryable<ProgramCard>(new MUQueryProvider(_client) { EnableSearchMutation = true, Sites = Sites }, false);
            Bundles = new MUQueryable<Bundle>(new MUQueryProvider(_client) { EnableSearchMutation = true }, false);

            ProgramCardsWithoutTotalSize = new MUQueryable<ProgramCard>(new MUQueryProvider(_client) { EnableSearchMutation = true, Sites = Sites, SkipTotalSize = true }, true);
            BundlesWithoutTotalSize = new MUQueryable<Bundle>(new MUQueryProvider(_client) { EnableSearchMutation = true, SkipTotalSize = true }, true);

            // Without EnableSearchMutation, queries on this view never gain the "search/" prefix.
            BundlesWithLastBroadcast = new MUQueryable<BundleWithProgramCard>(new MUQueryProvider(_client,"view/bundles-with-last-broadcast") , false);
            BundlesWithLastPrimaryBroadcastWithPublicAsset = new MUQueryable<BundleWithProgramCard>(new MUQueryProvider(_client, "view/bundles-with-last-primary-broadcast-with-public-asset") { EnableSearchMutation = true }, false);
            BundlesWithPublicAsset = new MUQueryable<BundleWithProgramCard>(new MUQueryProvider(_client, "view/bundles-with-public-asset") { EnableSearchMutation = true }, false);
            
            BundlesWithLastBroadcastAndWithoutTotalSize = new MUQueryable<BundleWithProgramCard>(new MUQueryProvider(_client,"view/bundles-with-last-broadcast") { SkipTotalSize = true }, true);
            
            BundlesWithPublicAssetAndWithoutTotalSize = new MUQueryable<BundleWithProgramCard>(new MUQueryProvider(_client,"view/bundles-with-public-asset"){EnableSearchMutation = true, SkipTotalSize = true} , true);
            
            
        }

        /// <summary>
        /// Builds "schedule/" plus the zero-padded year-month-day of date, then "@" and sourceUri;
        /// a Merged schedule also gets "?merge=true".
        /// </summary>
        public Schedule Schedule(string sourceUri, DateTime date, ScheduleType scheduleType = ScheduleType.Parted)
        {

            var requestUrl = string.Format(CultureInfo.InvariantCulture, "schedule/{0:yyyy}-{0:MM}-{0:dd}@{1}", date, sourceUri);
            if(scheduleType == ScheduleType.Merged)
            {
                requestUrl += "?merge=true";
            }
            
            // The second argument is the flag that FetchItems passes as SkipTotalSize, so false
            // here leaves the total size requested.
            var result = _client.Get<Schedule>(requestUrl, false);

            // Consume a single Schedule object, or throw exception if nothing has been returned.
            var item = result.Data.FirstOrDefault();

            // Only the first returned schedule is used; an empty result falls through to the
            // exception below.
            if (item != null)
            {

                // Deserializing does not translate UTC to local date - we translate twice to avoid bugs in ServiceStack where utc is converted twice or wrongly
                DateHelpers.LocalizeDateTimesInObject(item);

                // Every later broadcast with the same TransmissionOid as an earlier one is marked
                // as a continuation. For example, oids A, B, A, A mark the third and fourth
                // entries, while the first A and B stay unchanged.
                for (var idx = 0; idx < item.Broadcasts.Count; idx++)
                {
                    var bc = item.Broadcasts[idx];
                    if(bc.TransmissionOid.HasValue)
                    {
                        // Entries that are already continuations are filtered out, so each one is
                        // set at most once.
                        var list =
                            item.Broadcasts.Skip(idx + 1).Where(
                                b => !b.Continuation && b.TransmissionOid == bc.TransmissionOid).ToList();

                        list.ForEach(b => b.Continuation = true);
                    }
                }

                return item;
            }

            // The date is written in the round-trip "o" format so the message shows the exact
            // value requested.
            throw new InvalidOperationException("Cannot get schedule for " + sourceUri + " on " + date.ToString("o"));
        }

        /// <summary>
        /// Accepts only Channel bundles and forwards their SourceUrl as the source URI.
        /// </summary>
        public Schedule Schedule(Bundle channel, DateTime date, ScheduleType scheduleType = ScheduleType.Parted)
        {
            if (channel.BundleType != BundleType.Channel)
            {
                throw new ArgumentException("Can only get schedules for channels (BundleType: " + channel.BundleType + ")");
            }
            return Schedule(channel.SourceUrl, date, scheduleType);
        }

        public T Config<T>(string id)
        {
            var requestUrl = string.Format("configuration/{0}", id);

            // First throws InvalidOperationException when the configuration response has no items.
            var item = _client.Get<T>(requestUrl,true).Data.First();

            // Deserializing does not translate UTC to local date - we translate twice to avoid bugs in ServiceStack where utc is converted twice or wrongly
            DateHelpers.LocalizeDateTimesInObject(item);

            return item;
        }

        /// <summary>
        /// With days 7, count 10 and channel "a b", the URL is
        /// "view/programviews?days=7&amp;count=10&amp;channel=a%20b"; channelType adds
        /// "&amp;channeltype=" followed by its string value.
        /// </summary>
        public IEnumerable<ProgramCard> MostViewedPrograms(int days, int count, string channel, ChannelType? channelType)
        {
            var requestUrl = string.Format("view/programviews?days={0}&count={1}", days, count);

            if(!string.IsNullOrEmpty(channel))
            {
                requestUrl += "&channel=" + Uri.EscapeDataString(channel);
            }

            if(channelType != null)
            {
                requestUrl += "&channeltype=" + channelType.GetStringValue();
            }

            var result = _client.Get<ProgramCard>(requestUrl, true);
            DateHelpers.LocalizeDateTimesInObject(result.Data);
            return result.Data;
        }

        public IEnumerable<ProgramView> MostViewed(DateTime from, DateTime to, int count)
        {
            // Equal values are accepted and send a zero span.
            if (to < from)
            {
                throw new ArgumentException(string.Format("To [{0}] cannot be before from [{1}]", to, from));
            }

            var timespan = to - from;
            // from is converted to UTC and written as "yyyy-MM-dd HH:mm:ss" with a space, and span
            // is the invariant TimeSpan text, such as "1.02:00:00" for one day and two hours.
            var requestUrl = string.Format(CultureInfo.InvariantCulture, "programviews/mostviewed?from={0:yyyy}-{0:MM}-{0:dd} {0:HH}:{0:mm}:{0:ss}&span={1}&count={2}", from.ToUniversalTime(), timespan, count);
            var result = _client.Get<ProgramView>(requestUrl, true);
            DateHelpers.LocalizeDateTimesInObject(result);
            return result.Data;
        }

        /// <summary>
        /// With no argument, 100 items are requested.
        /// </summary>
        public IEnumerable<ProgramView> RecentlyViewed(int count = 100)
        {
            var requestUrl = "programviews/recentviews?count=" + count;
            var result = _client.Get<ProgramView>(requestUrl, true);
            DateHelpers.LocalizeDateTimesInObject(result);
            return result.Data;
        }

        /// <summary>
        /// Makes no request and only builds a URL from the client's base URL and the slug.
        /// </summary>
        public string ImageUrl(string programCardSlug)
        {
            return _client.BaseUrl + "/programcard/imageuri/" + programCardSlug;
        }

        public IEnumerable<ProgramCard> ProgramCardByServiceQueryContext(string serviceQueryContext)
        {
            // Unlike the other methods, this passes an absolute URL, the base URL followed by the
            // given context string.
            var result = _client.Get<ProgramCard>(_client.BaseUrl + serviceQueryContext, true);
            DateHelpers.LocalizeDateTimesInObject(result.Data);
            return result.Data;
        }
    }
}
