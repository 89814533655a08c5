/*
 * Describes one chapter by title, description, offset in milliseconds and its own assets.
 */
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models {
    public class Chapter : MUBaseModel {
        public string Title { get; set; }
        public string Description { get; set; }
        public long OffsetInMiliseconds { get; set; }
        public List<Asset> Assets { get; set; }
        /// <summary>
        /// Starts the asset list empty.
        /// </summary>
        public Chapter() {
            Assets = new List<Asset>();
        }
    }
}
