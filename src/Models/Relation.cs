/*
 * Describes one relation by urn, kind, slug and bundle type, with texts, an alternative image and
 * url, a selected chapter and a list of links created empty.
 */
using System;
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models {
    public class Relation : MUBaseModel {
        public string Urn { get; set; }
        public string Kind { get; set; }
        public string Slug { get; set; }
        public BundleType BundleType { get; set; }
        public string SubTitle { get; set; }
        public string Title { get; set; }
        public int? SelectedChapter { get; set; }
        public Image AlternativeImage { get; set; }
        public string AlternativeUrl { get; set; }
        public string Description { get; set; }
        public List<RelatedLink> Links { get; set; }
        /// <summary>
        /// Nullable, unlike the publish times on Bundle and ProgramCard, so a relation may carry no
        /// start time.
        /// </summary>
        public DateTime? StartPublish { get; set; }

        public Relation() {
            Links = new List<RelatedLink>();
        }
    }
}
