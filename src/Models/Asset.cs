using System;

namespace EVVEVAN.Common.LinqToMU.Models {
    /// <summary>
    /// A media resource attached to a program, with publishing window and playback details.
    /// </summary>
    public class Asset : EVVEVAN.Common.LinqToMU.Models.MUBaseModel {
        /// <summary>
        /// Type of asset eg. VideoResource, AudioResource
        /// </summary>
        private string _Kind;
        public string Kind {
            get {
                return this._Kind;
            }
            set {
                this._Kind = value;
            }
        }

        /// <summary>
        /// The url to the asset putting this in a browser will display info about this asset 
        /// not give access to the resources
        /// </summary>
        private string _Uri;
        public string Uri {
            get {
                return this._Uri;
            }
            set {
                this._Uri = value;
            }
        }

        /// <summary>
        /// Date this asset was published
        /// </summary>
        private System.DateTime _StartPublish;
        /// <summary>
        /// Publishing dates are DateTime values that DateHelpers converts to local time after
        /// loading.
        /// </summary>
        public System.DateTime StartPublish {
            get {
                return this._StartPublish;
            }
            set {
                this._StartPublish = value;
            }
        }

        /// <summary>
        /// Date when this asset will expire
        /// </summary>
        private System.DateTime _EndPublish;
        public System.DateTime EndPublish {
            get {
                return this._EndPublish;
            }
            set {
                this._EndPublish = value;
            }
        }

        /// <summary>
        /// Name of asset eg. Hightlight, Audiofile, Poster
        /// </summary>
        private string _Name;
        public string Name {
            get {
                return this._Name;
            }
            set {
                this._Name = value;
            }
        }

        /// <summary>
        /// Content type of asset eg. VIDEO/X-WMV
        /// </summary>
        private string _ContentType;
        public string ContentType {
            get {
                return this._ContentType;
            }
            set {
                this._ContentType = value;
            }
        }

        /// <summary>
        /// Duration of this asset in milliseconds. If this is an image, duration is always 0
        /// </summary>
        private long _DurationInMilliseconds;
        /// <summary>
        /// Zero for images.
        /// </summary>
        public long DurationInMilliseconds {
            get {
                return this._DurationInMilliseconds;
            }
            set {
                this._DurationInMilliseconds = value;
            }
        }

        /// <summary>
        /// Programs can only be watched inside Denmark
        /// </summary>
        private bool _RestrictedToDenmark;
        /// <summary>
        /// True when playback is limited to viewers inside Denmark.
        /// </summary>
        public bool RestrictedToDenmark {
            get {
                return this._RestrictedToDenmark;
            }
            set {
                this._RestrictedToDenmark = value;
            }
        }

        private int _ViewCount;
        public int ViewCount {
            get {
                return this._ViewCount;
            }
            set {
                this._ViewCount = value;
            }
        }
    }

}
