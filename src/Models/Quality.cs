using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models {
    /// <summary>
    /// One bitrate level with the streams offered at it.
    /// </summary>
    public class Quality : EVVEVAN.Common.LinqToMU.Models.MUBaseModel {

        /// <summary>
        /// Kilobits per second
        /// </summary>
        /// <value>The kbps.</value>
        private int _Kbps;
        public int Kbps {
            get {
                return this._Kbps;
            }
            set {
                this._Kbps = value;
            }
        }

        /// <value>The streams.</value>
        private List<MUStream> _Streams;
        public List<MUStream> Streams {
            get {
                return this._Streams;
            }
            set {
                this._Streams = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Quality"/> class.
        /// </summary>
        public Quality() {
            // Starts with an empty list, so Streams is not null unless set to null.
            this._Streams = new List<MUStream>();
        }
    }
}
