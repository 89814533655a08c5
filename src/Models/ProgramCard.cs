/*
 * Holds one program card as settable properties: identity and version, production numbers, genre
 * and channel data, publishing and audit times, rectification fields, and four child lists of
 * relations, broadcasts, assets and chapters. A new card gets each of these lists empty.
 */
using System;
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models {
    public class ProgramCard : MUBaseModel {
        public string Urn { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// A plain int, so a card whose version was never set reads as version 0.
        /// </summary>
        public int Version { get; set; }
        public string Slug { get; set; }
        public string ProductionNumber { get; set; }
        public string ProductionNumberDerived { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public ChannelType ChannelType { get; set; }
        public string GenreCode { get; set; }
        public string GenreText { get; set; }
        public string OnlineGenreText { get; set; }
        public string PrimaryBroadcastChannel { get; set; }
        /// <summary>
        /// Every DateTime on the card is non-nullable, so an unset time reads as DateTime.MinValue
        /// and a null check cannot tell it apart from a set one.
        /// </summary>
        public DateTime PrimaryBroadcastStartTime { get; set; }
        public string PrimaryBroadcastWhatsOnUri { get; set; }
        public string PrimaryChannel { get; set; }
        public DateTime StartPublish { get; set; }
        public DateTime EndPublish { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastModified { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
        public string SiteUrl { get; set; }
        public string RtmpHost { get; set; }
        public List<Relation> Relations { get; set; }
        public List<Broadcast> Broadcasts { get; set; }
        public List<Asset> Assets { get; set; }
        public List<Chapter> Chapters { get; set; }
        public string Subtitle { get; set; }
        /// <summary>
        /// Nullable, unlike the string episode number on ScheduleBroadcast, so a missing number is
        /// null and not zero.
        /// </summary>
        public int? EpisodeNumber { get; set; }
        public string Site { get; set; }
        public string PrimaryAssetKind { get; set; }
        public DateTime PrimaryAssetStartPublish { get; set; }
        public DateTime PrimaryAssetEndPublish { get; set; }
        public string CardType { get; set; }
        public string HostName { get; set; }
        public string PresentationUri { get; set; }
        public string OriginalTitle { get; set; }
        public bool RectificationAuto { get; set; }
        public string RectificationStatus { get; set; }
        public string RectificationLink { get; set; }
        public string RectificationLinkText { get; set; }
        public string RectificationText { get; set; }

        /// <summary>
        /// Creates the four lists empty so children can be added to a new card without a null check
        /// first.
        /// </summary>
        public ProgramCard() {
            Relations = new List<Relation>();
            Broadcasts = new List<Broadcast>();
            Assets = new List<Asset>();
            Chapters = new List<Chapter>();
        }
    }
}
