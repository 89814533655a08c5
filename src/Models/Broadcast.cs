using System;


namespace EVVEVAN.Common.LinqToMU.Models {
    /// <summary>
    /// One airing of a program on a channel, with announced and actual times.
    /// </summary>
    public class Broadcast : MUBaseModel {

        /// <summary>
        /// Shared placeholder instance; its properties are settable, so a change through one
        /// reference is seen by all users.
        /// </summary>
        public static readonly Broadcast Empty;

        /// <summary>
        /// User specified planned end time for this broadcast
        /// </summary>
        private System.DateTime _AnnouncedEndTime;
        /// <summary>
        /// Planned end time as announced.
        /// </summary>
        public System.DateTime AnnouncedEndTime {
            get {
                return this._AnnouncedEndTime;
            }
            set {
                this._AnnouncedEndTime = value;
            }
        }

        /// <summary>
        /// User specified planned start time for this broadcast
        /// </summary>
        private System.DateTime _AnnouncedStartTime;
        /// <summary>
        /// Planned start time as announced.
        /// </summary>
        public System.DateTime AnnouncedStartTime {
            get {
                return this._AnnouncedStartTime;
            }
            set {
                this._AnnouncedStartTime = value;
            }
        }

        /// <summary>
        /// Name of the channel
        /// </summary>
        private string _Channel;
        public string Channel {
            get {
                return this._Channel;
            }
            set {
                this._Channel = value;
            }
        }

        /// <summary>
        /// Whether or not this broadcast is a rerun
        /// </summary>
        private bool _IsRerun;
        /// <summary>
        /// True when this airing repeats an earlier one.
        /// </summary>
        public bool IsRerun {
            get {
                return this._IsRerun;
            }
            set {
                this._IsRerun = value;
            }
        }

        /// <summary>
        /// This will give you a "whats on channel" by pressing the uri in a webbrowser
        /// </summary>
        private string _WhatsOnUri;
        public string WhatsOnUri {
            get {
                return this._WhatsOnUri;
            }
            set {
                this._WhatsOnUri = value;
            }
        }

        /// <summary>
        /// The real start of the broadcast
        /// </summary>
        private System.DateTime _StartTime;
        /// <summary>
        /// Actual start time of the airing, as opposed to the announced one.
        /// </summary>
        public System.DateTime StartTime {
            get {
                return this._StartTime;
            }
            set {
                this._StartTime = value;
            }
        }

        /// <summary>
        /// The real end of the broadcast
        /// </summary>
        private System.DateTime _EndTime;
        /// <summary>
        /// Actual end time of the airing.
        /// </summary>
        public System.DateTime EndTime {
            get {
                return this._EndTime;
            }
            set {
                this._EndTime = value;
            }
        }

        /// <summary>
        /// Internal mu reference could be uri id
        /// </summary>
        private long _FirstPartOid;
        /// <summary>
        /// Reference to the first part of the broadcast in the service.
        /// </summary>
        public long FirstPartOid {
            get {
                return this._FirstPartOid;
            }
            set {
                this._FirstPartOid = value;
            }
        }

        /// <summary>
        /// Title of the this broadcast
        /// </summary>
        private string _Title;
        public string Title {
            get {
                return this._Title;
            }
            set {
                this._Title = value;
            }
        }

        /// <summary>
        /// Description of this broadcast
        /// </summary>
        private string _Description;
        public string Description {
            get {
                return this._Description;
            }
            set {
                this._Description = value;
            }
        }

        /// <summary>
        /// Generic published date
        /// </summary>
        private System.DateTime _BroadcastDate;
        public System.DateTime BroadcastDate {
            get {
                return this._BroadcastDate;
            }
            set {
                this._BroadcastDate = value;
            }
        }

        //Card types
        private bool _VideoHD;
        public bool VideoHD {
            get {
                return this._VideoHD;
            }
            set {
                this._VideoHD = value;
            }
        }

        /// <summary>
        /// Is widescreen
        /// </summary>
        private bool _VideoWidescreen;
        public bool VideoWidescreen {
            get {
                return this._VideoWidescreen;
            }
            set {
                this._VideoWidescreen = value;
            }
        }

        /// <summary>
        /// Is surround
        /// </summary>
        private bool _AudioSurround;
        public bool AudioSurround {
            get {
                return this._AudioSurround;
            }
            set {
                this._AudioSurround = value;
            }
        }

        /// <summary>
        /// Empty uses MinValue for its starts and MaxValue for its end, so any date falls inside
        /// its span; MinValue is not shifted by local time conversion.
        /// </summary>
        static Broadcast() {
            // Strings are set to empty rather than null so Empty can be displayed or compared
            // without null checks.
            Empty = new Broadcast() {
                AnnouncedStartTime = System.DateTime.MinValue,
                AnnouncedEndTime = System.DateTime.MinValue,
                Channel = "",
                IsRerun = false,
                WhatsOnUri = "",
                StartTime = System.DateTime.MinValue,
                EndTime = System.DateTime.MaxValue,
                FirstPartOid = 0,
                Title = "",
                Description = "",
                BroadcastDate = System.DateTime.MinValue.Date,
                VideoHD = false,
                VideoWidescreen = false,
                AudioSurround = false
            };
        }

    }
}
