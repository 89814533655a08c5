/*
 * Extends a broadcast with schedule details: production number, genre, texts, year and episode
 * kept as strings, a continuation flag and an optional transmission id.
 */
namespace EVVEVAN.Common.LinqToMU.Models {
    public class ScheduleBroadcast : Broadcast {
        public string ProductionNumber { get; set; }
        public string Category { get; set; }
        public string GenreCode { get; set; }
        public string GenreText { get; set; }
        public bool Printable { get; set; } //Is true ved det normale
        public string Intention { get; set; }
        public string TargetGroup { get; set; }
        public string Punchline { get; set; }
        public string OriginalTitle { get; set; }
        public string ProductionYear { get; set; }
        public string EpisodeNumber { get; set; }
        public bool Continuation { get; set; }
        public long? TransmissionOid { get; set; }

        /// <summary>
        /// Printable defaults to true, so a new schedule broadcast is printable unless a caller
        /// clears the flag.
        /// </summary>
        public ScheduleBroadcast() {
            Printable = true;
        }
    }
}
