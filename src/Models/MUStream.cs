/*
 * Model holding a single stream string; Quality keeps a list of these in its Streams property.
 */
namespace EVVEVAN.Common.LinqToMU.Models {
    public class MUStream : EVVEVAN.Common.LinqToMU.Models.MUBaseModel {

        private string _Stream;
        public string Stream {
            get {
                return this._Stream;
            }
            set {
                this._Stream = value;
            }
        }
    }
}
