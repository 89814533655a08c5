// The library's one short example: dotnet run --project examples/LinqToMU.Example -- <api root> <yyyy-MM-dd>
// It prints the latest TV news cards up to that date and the schedule of a channel bundle on it.
using System;
using System.Globalization;
using System.Linq;
using EVVEVAN.Common.LinqToMU;
using EVVEVAN.Common.LinqToMU.Models;
using EVVEVAN.Common.LinqToMU.QueryHelpers;

var ctx = new MUDataContext(args[0]);
var date = DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);

var latest = ctx.ProgramCards
    .Where(pc => pc.ChannelType == ChannelType.Tv && pc.Title.Like("news") && pc.PrimaryBroadcastStartTime < date.AddDays(1))
    .OrderByDescending(pc => pc.PrimaryBroadcastStartTime)
    .Take(2);
foreach (var card in latest)
{
    Console.WriteLine("{0:yyyy-MM-dd HH:mm} {1}", card.PrimaryBroadcastStartTime, card.Title);
}
Console.WriteLine("{0} cards match", ((MUQueryable<ProgramCard>)latest).TotalResultCount);

var channel = ctx.Bundles.First(b => b.BundleType == BundleType.Channel);
Console.WriteLine("Schedule of {0} on {1:yyyy-MM-dd}:", channel.Title, date);
foreach (var broadcast in ctx.Schedule(channel, date).Broadcasts)
{
    Console.WriteLine("{0:HH:mm}-{1:HH:mm} {2}{3}", broadcast.StartTime, broadcast.EndTime, broadcast.Title,
                      broadcast.Continuation ? " (continued)" : "");
}
