/*
 * Image model that extends Asset with Id and Size and redeclares Name and ContentType.
 */
namespace EVVEVAN.Common.LinqToMU.Models {
    public class Image : EVVEVAN.Common.LinqToMU.Models.Asset {

        private string _Id;
        public string Id {
            get {
                return _Id;
            }
            set {
                _Id = value;
            }
        }

        /// <summary>
        /// Hides Asset.Name with its own field, so a value set through an Image reference is not
        /// seen through an Asset reference; ContentType below behaves the same way.
        /// </summary>
        private string _Name;
        public string Name {
            get {
                return _Name;
            }
            set {
                _Name = value;
            }
        }

        private long _Size;
        public long Size {
            get {
                return _Size;
            }
            set {
                _Size = value;
            }
        }

        private string _ContentType;
        public string ContentType {
            get {
                return _ContentType;
            }
            set {
                _ContentType = value;
            }
        }
    }

}
