using System;
using System.Linq;
using EVVEVAN.Common.LinqToMU;
using EVVEVAN.Common.LinqToMU.Models;
using Xunit;

namespace EVVEVAN.Common.LinqToMU.Tests
{
    /// <summary>
    /// Joins the collection that MUServiceCollection defines, so xUnit passes the constructor the
    /// single shared MUServiceFixture and doesn't run these tests in parallel with the collection's
    /// other tests.
    /// </summary>
    [Collection("MU service")]
    public class DataJobTests
    {
        private readonly MUServiceFixture _service;
        private readonly MUDataContext _ctx;

        public DataJobTests(MUServiceFixture service)
        {
            _service = service;
            _ctx = new MUDataContext(service.Root);
        }

        /// <summary>
        /// Builds a UTC instant in March 2024, the month of every fixed date in the fixture data;
        /// for example, Utc(5, 10) is 2024-03-05 10:00 UTC.
        /// </summary>
        private static DateTime Utc(int day, int hour, int minute = 0)
        {
            return new DateTime(2024, 3, day, hour, minute, 0, DateTimeKind.Utc);
        }

        [Fact]
        public void ProgramCardsAreFilteredOrderedAndCounted()
        {
            // The three TV cards start on March 4, 5 and 6, so newest first and cut to two leaves
            // news-2 and news-1, while the total still counts all three matches before the limit.
            var query = _ctx.ProgramCards.Where(pc => pc.ChannelType == ChannelType.Tv)
                .OrderByDescending(pc => pc.PrimaryBroadcastStartTime).Take(2);
            var cards = query.ToList();

            Assert.Equal(new[] { "news-2", "news-1" }, cards.Select(pc => pc.Slug));
            Assert.Equal(Utc(6, 10), cards[0].PrimaryBroadcastStartTime.ToUniversalTime());
            Assert.Equal("news", cards[0].Relations.Single().Slug);
            Assert.Equal(3, ((MUQueryable<ProgramCard>)query).TotalResultCount);
        }

        [Fact]
        public void Bundles()
        {
            // Only dr1 has BundleType Channel in the data, so Single finds exactly one.
            var bundle = _ctx.Bundles.Where(b => b.BundleType == BundleType.Channel).ToList().Single();
            Assert.Equal("dr1", bundle.Slug);
            Assert.Equal(MUServiceFixture.DR1, bundle.SourceUrl);
            Assert.Equal(ChannelType.Tv, bundle.ChannelType);
        }

        [Fact]
        public void BundleViewsCarryTheirProgramCard()
        {
            // The news bundle relates to news-1, news-2 and news-3, and the latest primary
            // broadcast among them is news-2 on March 6; p1-show has only radio-1; dr1 has no
            // related card and drops out. When a public asset is required, news-2 drops because
            // its asset ended 48 hours ago, and radio-1 has no asset, so news-1 beats news-3 by
            // broadcast time. By asset publish time, news-3 (March 8) is the latest.
            Assert.Equal(new[] { "news:news-2", "p1-show:radio-1" },
                _ctx.BundlesWithLastBroadcast.ToList().Select(b => b.Slug + ":" + b.ProgramCard.Slug));
            Assert.Equal(new[] { "news:news-1" },
                _ctx.BundlesWithLastPrimaryBroadcastWithPublicAsset.ToList().Select(b => b.Slug + ":" + b.ProgramCard.Slug));
            Assert.Equal(new[] { "news:news-3" },
                _ctx.BundlesWithPublicAsset.Where(b => b.ProgramCard.Title == "News 3").ToList().Select(b => b.Slug + ":" + b.ProgramCard.Slug));
        }

        [Fact]
        public void FirstFirstOrDefaultAndSelectRunOnWhatWasFetched()
        {
            Assert.Equal("News 2", _ctx.ProgramCards.First(pc => pc.Slug == "news-2").Title);
            Assert.Null(_ctx.ProgramCards.Where(pc => pc.Slug == "none").FirstOrDefault());
            Assert.Equal(new[] { "Radio 1" }, _ctx.ProgramCards.Where(pc => pc.Site == "p1.dk").Select(pc => pc.Title).ToList());
            Assert.Equal("Radio 1", _ctx.ProgramCards.Where(pc => pc.Site == "p1.dk").Select(pc => pc.Title).First());
            Assert.Equal(new[] { "News 1" }, _ctx.ProgramCards.Where(pc => pc.Site == "dr.dk").Select(pc => pc.Title).Take(1).ToList());

            // Only news-1 and news-3 have a broadcast on DR1; the broadcast of news-2 is on DR2.
            var onDr1 = from pc in _ctx.ProgramCards from b in pc.Broadcasts where b.Channel == "DR1" select pc;
            Assert.Equal(new[] { "news-1", "news-3" }, onDr1.ToList().Select(pc => pc.Slug));
            Assert.Equal(new[] { "NEWS 1", "NEWS 3" },
                (from pc in _ctx.ProgramCards from b in pc.Broadcasts where b.Channel == "DR1" select pc.Title.ToUpper()).ToList());
        }

        [Fact]
        public void SchedulePartedAndMerged()
        {
            // The March 5 DR1 schedule has version 3 and three broadcasts, and the third repeats
            // TransmissionOid 7 of the first, which is the one the test expects marked as a
            // continuation.
            var parted = _ctx.Schedule(MUServiceFixture.DR1, new DateTime(2024, 3, 5));
            Assert.Equal(3, parted.Version);
            Assert.Equal(new[] { false, false, true }, parted.Broadcasts.Select(b => b.Continuation));

            var channel = _ctx.Bundles.Where(b => b.Slug == "dr1").ToList().Single();
            var merged = _ctx.Schedule(channel, new DateTime(2024, 3, 5), ScheduleType.Merged);
            Assert.Equal(new[] { "News", "Weather" }, merged.Broadcasts.Select(b => b.Title));
            Assert.Equal(Utc(5, 11), merged.Broadcasts[0].EndTime.ToUniversalTime());
            Assert.Equal(Utc(5, 11), merged.Broadcasts[0].AnnouncedEndTime.ToUniversalTime());
        }

        [Fact]
        public void ScheduleRefusesSeriesAndDaysWithoutSchedule()
        {
            var series = _ctx.Bundles.Where(b => b.Slug == "news").ToList().Single();
            Assert.Throws<ArgumentException>(() => _ctx.Schedule(series, new DateTime(2024, 3, 5)));
            Assert.Throws<InvalidOperationException>(() => _ctx.Schedule(MUServiceFixture.DR1, new DateTime(2024, 3, 6)));
        }

        [Fact]
        public void Configuration()
        {
            Assert.Equal("hello", _ctx.Config<string>("greeting"));
            // launch is 2024-03-05T10:00:00Z in the configuration data.
            Assert.Equal(Utc(5, 10), _ctx.Config<DateTime>("launch").ToUniversalTime());
        }

        [Fact]
        public void ViewStatistics()
        {
            // The five views of news-3 are ten days old and the two views of radio-1 are on P1, so
            // only news-1 (three views) and news-2 (one view) remain, most viewed first.
            Assert.Equal(new[] { "news-1", "news-2" },
                _ctx.MostViewedPrograms(2, 5, MUServiceFixture.DR1, ChannelType.Tv).Select(pc => pc.Slug));

            // Over the last 20 days every view counts: news-3 has five, news-1 three, radio-1 two
            // and news-2 one, and only the top two are kept.
            var mostViewed = _ctx.MostViewed(DateTime.Now.AddDays(-20), DateTime.Now, 2).ToList();
            Assert.Equal(new[] { "news-3:5", "news-1:3" }, mostViewed.Select(v => v.ProgramCard.Slug + ":" + v.TotalViews));
            // A range that ends before it starts is expected to be refused.
            Assert.Throws<ArgumentException>(() => _ctx.MostViewed(DateTime.Now, DateTime.Now.AddDays(-1), 2));

            // The order follows each card's newest view: news-2 was viewed 30 minutes ago and
            // news-1 an hour ago, and each comes with its total view count.
            Assert.Equal(new[] { "news-2:1", "news-1:3" },
                _ctx.RecentlyViewed(2).Select(v => v.ProgramCard.Slug + ":" + v.TotalViews));
        }

        [Fact]
        public void ImageUrlAndServiceQueryContext()
        {
            Assert.Equal(_service.Root + "programcard/imageuri/news-1", _ctx.ImageUrl("news-1"));
            Assert.Equal(new[] { "News 1" },
                _ctx.ProgramCardByServiceQueryContext("/programcard?Slug='news-1'").Select(pc => pc.Title));
        }

        [Fact]
        public void RefusedRequestNamesTheUrl()
        {
            var ctx = new MUDataContext(_service.Root + "missing/");
            var error = Assert.Throws<InvalidOperationException>(() => ctx.ProgramCards.ToList());
            Assert.Contains(_service.Root + "missing/programcard?", error.Message);
        }
    }
}
