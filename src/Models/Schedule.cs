/*
 * Holds a schedule for one channel and broadcast date as a list of ScheduleBroadcast entries,
 * tagged with a Version number.
 */
using System;
using System.Collections.Generic;

namespace EVVEVAN.Common.LinqToMU.Models {
    public class Schedule {

        private int _Version;
        public int Version {
            get {
                return this._Version;
            }
            set {
                this._Version = value;
            }
        }


        private System.DateTime _BroadcastDate;
        public System.DateTime BroadcastDate {
            get {
                return this._BroadcastDate;
            }
            set {
                this._BroadcastDate = value;
            }
        }


        private string _Channel;
        public string Channel {
            get {
                return this._Channel;
            }
            set {
                this._Channel = value;
            }
        }


        private List<ScheduleBroadcast> _Broadcasts;
        public List<ScheduleBroadcast> Broadcasts {
            get {
                return this._Broadcasts;
            }
            set {
                this._Broadcasts = value;
            }
        }

        /// <summary>
        /// Starts Broadcasts as an empty list so entries can be added without a null check; it
        /// becomes null again only if null is assigned through the setter.
        /// </summary>
        public Schedule() {
            this._Broadcasts = new List<ScheduleBroadcast>();
        }
    }

}
