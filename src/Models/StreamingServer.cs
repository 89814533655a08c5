using System;
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models {
    /// <summary>
    /// A streaming server with the link type used to reach it and its available qualities.
    /// </summary>
    public class StreamingServer : EVVEVAN.Common.LinqToMU.Models.MUBaseModel {

        /// <summary>
        /// Name of the streaming server
        /// </summary>
        private string _Server;
        public string Server {
            get {
                return this._Server;
            }
            set {
                this._Server = value;
            }
        }

        /// <summary>
        /// Type of link used to access the qualities below
        /// </summary>
        private string _LinkType;
        public string LinkType {
            get {
                return this._LinkType;
            }
            set {
                this._LinkType = value;
            }
        }

        private List<Quality> _Qualities;
        public List<Quality> Qualities {
            get {
                return this._Qualities;
            }
            set {
                this._Qualities = value;
            }
        }

        /// <summary>
        /// Flag indicating if a user can change quality dynamically while the clip is playing a session
        /// </summary>
        private bool _DynamicUserQualityChange;
        public bool DynamicUserQualityChange {
            get {
                return this._DynamicUserQualityChange;
            }
            set {
                this._DynamicUserQualityChange = value;
            }
        }

        /// <summary>
        /// Qualities starts empty rather than null so callers can iterate it directly.
        /// </summary>
        public StreamingServer() {
            this._Qualities = new List<Quality>();
        }
    }

}
