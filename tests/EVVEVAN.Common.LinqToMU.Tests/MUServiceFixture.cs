using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace EVVEVAN.Common.LinqToMU.Tests
{
    /// <summary>
    /// Starts the MU stand-in in-process on a free port with a small data file; times that a job
    /// compares with now are written relative to now.
    /// </summary>
    public class MUServiceFixture : IDisposable
    {
        /// <summary>
        /// The channel source URL serves as the primary channel of news-1 and news-2, as the dr1
        /// bundle's SourceUrl, and as the channel of the schedule; the tests also pass it as a
        /// channel argument.
        /// </summary>
        public const string DR1 = "dr.dk/mas/whatson/channel/DR1";

        private readonly HttpListener _listener;
        /// <summary>
        /// Path.GetTempFileName creates an empty file right away; the constructor overwrites it and
        /// Dispose deletes it.
        /// </summary>
        private readonly string _dataFile = Path.GetTempFileName();

        public string Root { get; private set; }

        public MUServiceFixture()
        {
            // Binding to port 0 lets the operating system choose a free port; the probe is stopped
            // right after the port is read, so the HttpListener can take that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            // Formats the instant h hours before now in UTC with a Z suffix; a negative h gives a
            // future time, so hoursAgo(-48) is two days ahead.
            Func<double, string> hoursAgo = h => DateTime.UtcNow.AddHours(-h).ToString("yyyy-MM-ddTHH:mm:ssZ");
            string past = hoursAgo(48), future = hoursAgo(-48);
            // In this $$ raw string, {{...}} interpolates and single braces stay literal JSON. The
            // data is shaped for the tests: news-2's asset ended at past, so only news-1 and
            // news-3 have a public asset; radio-1 has no assets; no card relates to dr1; the first
            // and third broadcasts of the schedule share TransmissionOid 7; and the views of
            // news-3 lie 240 to 244 hours back, outside short recent windows but inside 20 days.
            File.WriteAllText(_dataFile, $$"""
            {
              "programcard": [
                { "Slug": "news-1", "Title": "News 1", "Version": 1, "ChannelType": "TV", "PrimaryChannel": "{{DR1}}", "Site": "dr.dk",
                  "PrimaryBroadcastStartTime": "2024-03-05T10:00:00Z", "PrimaryAssetStartPublish": "2024-03-05T11:00:00Z",
                  "Relations": [ { "Slug": "news" } ], "Broadcasts": [ { "Channel": "DR1" } ],
                  "Assets": [ { "Kind": "VideoResource", "StartPublish": "{{past}}", "EndPublish": "{{future}}" } ] },
                { "Slug": "news-2", "Title": "News 2", "Version": 2, "ChannelType": "TV", "PrimaryChannel": "{{DR1}}", "Site": "dr.dk",
                  "PrimaryBroadcastStartTime": "2024-03-06T10:00:00Z", "PrimaryAssetStartPublish": "2024-03-06T11:00:00Z",
                  "Relations": [ { "Slug": "news" } ], "Broadcasts": [ { "Channel": "DR2" } ],
                  "Assets": [ { "Kind": "VideoResource", "StartPublish": "2024-03-06T11:00:00Z", "EndPublish": "{{past}}" } ] },
                { "Slug": "news-3", "Title": "News 3", "Version": 3, "ChannelType": "TV", "PrimaryChannel": "dr.dk/mas/whatson/channel/DR2", "Site": "other.dk",
                  "PrimaryBroadcastStartTime": "2024-03-04T10:00:00Z", "PrimaryAssetStartPublish": "2024-03-08T11:00:00Z",
                  "Relations": [ { "Slug": "news" } ], "Broadcasts": [ { "Channel": "DR1" } ],
                  "Assets": [ { "Kind": "VideoResource", "StartPublish": "{{past}}", "EndPublish": "{{future}}" } ] },
                { "Slug": "radio-1", "Title": "Radio 1", "Version": 1, "ChannelType": "RADIO", "PrimaryChannel": "dr.dk/mas/whatson/channel/P1", "Site": "p1.dk",
                  "PrimaryBroadcastStartTime": "2024-03-07T10:00:00Z", "Relations": [ { "Slug": "p1-show" } ] }
              ],
              "bundle": [
                { "Slug": "news", "Title": "News", "BundleType": "Series", "ChannelType": "TV" },
                { "Slug": "p1-show", "Title": "P1 show", "BundleType": "Series", "ChannelType": "RADIO" },
                { "Slug": "dr1", "Title": "DR1", "BundleType": "Channel", "ChannelType": "TV", "SourceUrl": "{{DR1}}" }
              ],
              "schedule": [
                { "Channel": "{{DR1}}", "BroadcastDate": "2024-03-05T00:00:00Z", "Version": 3, "Broadcasts": [
                  { "Title": "News", "TransmissionOid": 7, "StartTime": "2024-03-05T10:00:00Z", "EndTime": "2024-03-05T10:30:00Z", "AnnouncedEndTime": "2024-03-05T10:30:00Z" },
                  { "Title": "Weather", "TransmissionOid": 8, "StartTime": "2024-03-05T10:30:00Z", "EndTime": "2024-03-05T10:35:00Z", "AnnouncedEndTime": "2024-03-05T10:35:00Z" },
                  { "Title": "News", "TransmissionOid": 7, "StartTime": "2024-03-05T10:35:00Z", "EndTime": "2024-03-05T11:00:00Z", "AnnouncedEndTime": "2024-03-05T11:00:00Z" } ] }
              ],
              "configuration": { "greeting": "hello", "launch": "2024-03-05T10:00:00Z" },
              "programviews": [
                { "Slug": "news-1", "Time": "{{hoursAgo(1)}}" }, { "Slug": "news-1", "Time": "{{hoursAgo(2)}}" }, { "Slug": "news-1", "Time": "{{hoursAgo(3)}}" },
                { "Slug": "news-2", "Time": "{{hoursAgo(0.5)}}" },
                { "Slug": "radio-1", "Time": "{{hoursAgo(4)}}" }, { "Slug": "radio-1", "Time": "{{hoursAgo(5)}}" },
                { "Slug": "news-3", "Time": "{{hoursAgo(240)}}" }, { "Slug": "news-3", "Time": "{{hoursAgo(241)}}" }, { "Slug": "news-3", "Time": "{{hoursAgo(242)}}" },
                { "Slug": "news-3", "Time": "{{hoursAgo(243)}}" }, { "Slug": "news-3", "Time": "{{hoursAgo(244)}}" }
              ]
            }
            """);
            // Start returns once the listener is listening and serves requests on a background
            // thread, so tests can query Root as soon as the fixture exists.
            _listener = MUService.Service.Start(_dataFile, Root);
        }

        public void Dispose()
        {
            _listener.Stop();
            File.Delete(_dataFile);
        }
    }

    /// <summary>
    /// xUnit creates MUServiceFixture once for all classes in this collection and disposes it after
    /// the last of them has run.
    /// </summary>
    [CollectionDefinition("MU service")]
    public class MUServiceCollection : ICollectionFixture<MUServiceFixture>
    {
    }
}
