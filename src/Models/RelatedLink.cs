/*
 * Plain title-and-URL pair for a link, outside the MUBaseModel hierarchy. It has no constructor,
 * so both properties start as null.
 */
namespace EVVEVAN.Common.LinqToMU.Models {
    public class RelatedLink {

        /// <summary>
        /// Link title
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
        /// Link url
        /// </summary>
        private string _Url;
        public string Url {
            get {
                return this._Url;
            }
            set {
                this._Url = value;
            }
        }
    }

}
