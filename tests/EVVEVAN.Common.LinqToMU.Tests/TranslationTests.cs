/*
 * Checks how LINQ queries over the data context are turned into request URLs by reading RequestUrl
 * off the queryable and comparing it with the expected path and query string. Each Fact covers one
 * family of expressions: comparisons and their negations, merged bounds, enums and booleans, set
 * membership, search-only operators, dotted sub-field paths, ordering and paging, dates,
 * SelectMany, and expressions that must fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVVEVAN.Common.LinqToMU;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Common.LinqToMU.QueryHelpers;
using Xunit;

namespace EVVEVAN.Common.LinqToMU.Tests
{
    public class TranslationTests
    {
        /// <summary>
        /// The tests only inspect translated URLs and do not depend on any reply from this address.
        /// </summary>
        private readonly MUDataContext _ctx = new MUDataContext("http://127.0.0.1:1/api/");

        /// <summary>
        /// The cast assumes the query came from this context. Any other IQueryable throws
        /// InvalidCastException here.
        /// </summary>
        private static string Url<T>(IQueryable<T> query)
        {
            return ((MUQueryable<T>)query).RequestUrl;
        }

        [Fact]
        public void EqualityAndComparisons()
        {
            Assert.Equal("programcard?Title='x'", Url(_ctx.ProgramCards.Where(pc => pc.Title == "x")));
            // A constant on the left is moved to the right, so 5 < Version becomes Version greater
            // than 5.
            Assert.Equal("programcard?Version=$gt(5)", Url(_ctx.ProgramCards.Where(pc => 5 < pc.Version)));
            Assert.Equal("programcard?Version=$ne(2)&Version=$lte(3)", Url(_ctx.ProgramCards.Where(pc => pc.Version != 2 && pc.Version <= 3)));
            // Reserved characters in values are percent-escaped, & as %26, = as %3D and ' as %27,
            // so they cannot break the query string.
            Assert.Equal("programcard?Title='a%26b%3D%27c%27'", Url(_ctx.ProgramCards.Where(pc => pc.Title == "a&b='c'")));
            // Negation flips the operator: not greater than 5 becomes $lte(5), and not equal
            // becomes $ne. The clauses keep their source order.
            Assert.Equal("programcard?Version=$lte(5)&Title=$ne('x')", Url(_ctx.ProgramCards.Where(pc => !(pc.Version > 5) && !(pc.Title == "x"))));
        }

        [Fact]
        public void TwoBoundsOfOneKindKeepTheStricter()
        {
            // Of two lower bounds, 5 is kept because every value above 5 is also above 3.
            Assert.Equal("programcard?Version=$gt(5)", Url(_ctx.ProgramCards.Where(pc => pc.Version > 3 && pc.Version > 5)));
            Assert.Equal("programcard?Version=$lt(3)", Url(_ctx.ProgramCards.Where(pc => pc.Version < 3 && pc.Version < 5)));
        }

        [Fact]
        public void LowerAndUpperBoundBecomeBetween()
        {
            // The inclusive bounds 1 and 9 merge into one $between clause, which is placed after
            // the Title clause.
            Assert.Equal("programcard?Title='x'&Version=$between(1,9)",
                Url(_ctx.ProgramCards.Where(pc => pc.Title == "x" && pc.Version >= 1 && pc.Version <= 9)));
        }

        [Fact]
        public void EnumsAndBareBools()
        {
            // The enum is sent as 'TV', and a bare boolean member becomes an explicit =true. Its
            // negation below becomes =false.
            Assert.Equal("programcard?ChannelType='TV'&RectificationAuto=true",
                Url(_ctx.ProgramCards.Where(pc => pc.ChannelType == ChannelType.Tv && pc.RectificationAuto)));
            Assert.Equal("programcard?RectificationAuto=false", Url(_ctx.ProgramCards.Where(pc => !pc.RectificationAuto)));
        }

        [Fact]
        public void ContainsAndIsNullOrEmpty()
        {
            var list = new List<string> { "a", "b" };
            var array = new[] { "c" };
            Assert.Equal("programcard?Slug=$in('a','b')", Url(_ctx.ProgramCards.Where(pc => list.Contains(pc.Slug))));
            Assert.Equal("programcard?Slug=$nin('c')", Url(_ctx.ProgramCards.Where(pc => !array.Contains(pc.Slug))));
            // An empty list still produces an $in clause with no values, rather than the clause
            // being dropped.
            Assert.Equal("programcard?Slug=$in()", Url(_ctx.ProgramCards.Where(pc => new List<string>().Contains(pc.Slug))));
            // IsNullOrEmpty becomes a range test against a single space, escaped as %20: below it
            // in the plain form, at or above it when negated.
            Assert.Equal("programcard?Title=$lt('%20')", Url(_ctx.ProgramCards.Where(pc => string.IsNullOrEmpty(pc.Title))));
            Assert.Equal("programcard?Title=$gte('%20')", Url(_ctx.ProgramCards.Where(pc => !string.IsNullOrEmpty(pc.Title))));
        }

        [Fact]
        public void LikeSearchesWhereSearchMutationIsOn()
        {
            // Like moves ProgramCards and Bundles onto the search/ path, while the view-backed
            // queryable keeps its view/ path.
            Assert.Equal("search/programcard?Title=$like('x')", Url(_ctx.ProgramCards.Where(pc => pc.Title.Like("x"))));
            Assert.Equal("search/bundle?Title=$like('x')", Url(_ctx.Bundles.Where(b => b.Title.Like("x"))));
            Assert.Equal("view/bundles-with-last-broadcast?Title=$like('x')", Url(_ctx.BundlesWithLastBroadcast.Where(b => b.Title.Like("x"))));
        }

        [Fact]
        public void Exists()
        {
            Assert.Equal("programcard?Subtitle=$exists(true)", Url(_ctx.ProgramCards.Where(pc => pc.Subtitle.Exists())));
            Assert.Equal("programcard?Subtitle=$exists(false)", Url(_ctx.ProgramCards.Where(pc => !pc.Subtitle.Exists())));
        }

        [Fact]
        public void SubCollectionHelpersGiveDottedPaths()
        {
            // Both _Broadcasts() and _Field with a path string yield a dotted field name such as
            // Broadcasts.Channel.
            Assert.Equal("programcard?Broadcasts.Channel='DR1'&Assets.Kind='Video'",
                Url(_ctx.ProgramCards.Where(pc => pc._Broadcasts().Channel == "DR1" && pc._Field<string>("Assets.Kind") == "Video")));
        }

        [Fact]
        public void OrderingWithSkipAndTakeLast()
        {
            // The orderby clause comes first even though OrderBy follows Where, and limit precedes
            // offset even though Skip came before Take.
            Assert.Equal("programcard?Title=$orderby('asc')&Version=$gt(1)&limit=10&offset=20",
                Url(_ctx.ProgramCards.Where(pc => pc.Version > 1).OrderBy(pc => pc.Title).Skip(20).Take(10)));
            Assert.Equal("bundle?Title=$orderby('desc')", Url(_ctx.Bundles.OrderByDescending(b => b.Title)));
        }

        [Fact]
        public void DateTimes()
        {
            // A DateTime at midnight is sent as a bare date.
            Assert.Equal("programcard?StartPublish=$gt(date(2024-03-05))",
                Url(_ctx.ProgramCards.Where(pc => pc.StartPublish > new DateTime(2024, 3, 5))));
            var withTime = new DateTime(2024, 3, 5, 10, 30, 0, DateTimeKind.Local);
            // A value with a time part is converted to UTC and printed with seconds. The expected
            // string is built the same way, so the test holds in any time zone.
            Assert.Equal("programcard?StartPublish=$lt(date(" + withTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss") + "))",
                Url(_ctx.ProgramCards.Where(pc => pc.StartPublish < withTime)));
        }

        [Fact]
        public void SelectManyIsFlattenedIntoADottedPath()
        {
            // A filter on the SelectMany range variable becomes a filter on the parent card using
            // the path Broadcasts.Channel.
            var query = from pc in _ctx.ProgramCards from b in pc.Broadcasts where b.Channel == "DR1" select pc;
            Assert.Equal("programcard?Broadcasts.Channel='DR1'", Url(query));
            var pairs = _ctx.ProgramCards.SelectMany(pc => pc.Broadcasts, (pc, b) => new { pc, b }).Where(x => x.b.Channel == "DR1");
            // Even through an anonymous pair, x.b still resolves back to Broadcasts.
            Assert.Equal("programcard?Broadcasts.Channel='DR1'", Url(pairs.Select(x => x)));
        }

        [Fact]
        public void NullValuesAndUnsupportedMethodsThrow()
        {
            // A null comparison value raises InvalidOperationException. Count and the negation of
            // a whole conjunction raise NotSupportedException.
            Assert.Throws<InvalidOperationException>(() => Url(_ctx.ProgramCards.Where(pc => pc.Title == null)));
            Assert.Throws<NotSupportedException>(() => _ctx.ProgramCards.Count());
            Assert.Throws<NotSupportedException>(() => Url(_ctx.ProgramCards.Where(pc => !(pc.Version > 1 && pc.Title == "x"))));
        }
    }
}
