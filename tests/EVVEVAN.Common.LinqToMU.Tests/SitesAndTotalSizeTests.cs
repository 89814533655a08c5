/*
 * Runs queries against the shared service fixture to check two things a data context does:
 * restricting queries to a set of sites, and choosing whether each request asks the service to
 * count all matches. RecordingClient sits between the context and the service. It logs the
 * skip-total flag of every Get call before passing the call on, so a test can see which entry
 * point set the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVEVAN.Common.LinqToMU;
using EVVEVAN.Common.LinqToMU.Models;
using Xunit;

namespace EVVEVAN.Common.LinqToMU.Tests
{
    /// <summary>
    /// Puts this class in the "MU service" collection, so xUnit shares that collection's fixture
    /// and does not run these tests in parallel with others in the collection.
    /// </summary>
    [Collection("MU service")]
    public class SitesAndTotalSizeTests
    {
        private readonly MUServiceFixture _service;

        public SitesAndTotalSizeTests(MUServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// Records the skip-total flag of every request it passes on.
        /// </summary>
        private class RecordingClient : MURequestClient
        {
            public readonly List<bool> SkipTotalSizes = new List<bool>();

            public RecordingClient(string apiRoot) : base(apiRoot)
            {
            }

            public override Result<T> Get<T>(string url, bool skipTotalSize)
            {
                SkipTotalSizes.Add(skipTotalSize);
                return base.Get<T>(url, skipTotalSize);
            }
        }

        [Fact]
        public void SitesFilterQueriesWithAndWithoutAFilter()
        {
            var ctx = new MUDataContext(_service.Root);
            ctx.Sites.Add("dr.dk");
            ctx.Sites.Add("p1.dk");

            // With both sites set, the unfiltered query returns the three fixture cards. The
            // second query shows that a Where filter still applies on top of the site restriction,
            // so it drops radio-1.
            Assert.Equal(new[] { "news-1", "news-2", "radio-1" }, ctx.ProgramCards.ToList().Select(pc => pc.Slug));
            Assert.Equal(new[] { "news-1", "news-2" },
                ctx.ProgramCards.Where(pc => pc.ChannelType == ChannelType.Tv).ToList().Select(pc => pc.Slug));
        }

        [Fact]
        public void WithoutTotalSizeQueriesAskTheServiceToSkipTheTotal()
        {
            var client = new RecordingClient(_service.Root.TrimEnd('/'));
            var ctx = new MUDataContext(client);

            var withoutTotal = ctx.ProgramCardsWithoutTotalSize.Where(pc => pc.Site == "dr.dk");
            Assert.Equal(new[] { "news-1", "news-2" }, withoutTotal.ToList().Select(pc => pc.Slug));
            // A single entry shows that the query made one request, and true shows that the
            // without-total entry point asked the service to skip counting.
            Assert.Equal(new[] { true }, client.SkipTotalSizes);
            // No count came back, so reading TotalResultCount throws.
            Assert.Throws<Exception>(() => ((MUQueryable<ProgramCard>)withoutTotal).TotalResultCount);

            var withTotal = ctx.ProgramCards.Where(pc => pc.Site == "dr.dk");
            withTotal.ToList();
            // ProgramCards sends false, so the service reports the count, which here is 2.
            Assert.Equal(new[] { true, false }, client.SkipTotalSizes);
            Assert.Equal(2, ((MUQueryable<ProgramCard>)withTotal).TotalResultCount);
        }
    }
}
