/*
 * Pairs a ProgramCard with its TotalViews count; it does not derive from MUBaseModel, so the
 * _Field query helper cannot be called on it.
 */
namespace EVVEVAN.Common.LinqToMU.Models {
    public class ProgramView {

        private int _TotalViews;
        public int TotalViews {
            get {
                return this._TotalViews;
            }
            set {
                this._TotalViews = value;
            }
        }


        private ProgramCard _ProgramCard;
        public ProgramCard ProgramCard {
            get {
                return this._ProgramCard;
            }
            set {
                this._ProgramCard = value;
            }
        }
    }

}
