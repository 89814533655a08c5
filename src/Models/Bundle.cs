/*
 * Holds one bundle as settable properties: flags, host and address strings, titles and texts, a
 * publishing window, and three child lists of relations, assets and streaming servers. It has no
 * behaviour beyond creating those lists empty.
 */
using System;
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models {
    public class Bundle : MUBaseModel {
        public string Urn { get; set; }
        public ChannelType ChannelType { get; set; }
        public bool Dirty { get; set; }
        public bool DrChannel { get; set; }
        public bool ApprovedByEditor { get; set; }
        public string HostName { get; set; }
        public string LogoUri { get; set; }
        public string SourceUrl { get; set; }
        public string Url { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public string ContactInformation { get; set; }
        /// <summary>
        /// This and EndPublish are not nullable, so an unset time reads as DateTime.MinValue and
        /// not as null.
        /// </summary>
        public DateTime StartPublish { get; set; }
        public DateTime EndPublish { get; set; }
        public string Slug { get; set; }
        public BundleType BundleType { get; set; }
        public string PrimaryChannel { get; set; }
        public string SiteUrl { get; set; }
        public string OnlineGenreText { get; set; }
        public string BroadcastDescription { get; set; }
        public string PodcastFeedPath { get; set; }
        public bool IsPodcastable { get; set; }
        public bool ShowArticles { get; set; }
        public bool ShowWebPage { get; set; }
        public int EktorpBlogID { get; set; }
        public bool WebChannel { get; set; }
        /// <summary>
        /// Nullable, so an absent subject stays apart from an id of zero.
        /// </summary>
        public int? SyndicationSubjectId { get; set; }
        public List<Relation> Relations { get; set; }
        public List<Asset> Assets { get; set; }
        public List<StreamingServer> StreamingServers { get; set; }

        /// <summary>
        /// Creates all three lists empty so items can be added to a new bundle at once. The setters
        /// stay public, so a caller can still replace the lists or set them to null.
        /// </summary>
        public Bundle() {
            Relations = new List<Relation>();
            Assets = new List<Asset>();
            StreamingServers = new List<StreamingServer>();
        }
    }
}
