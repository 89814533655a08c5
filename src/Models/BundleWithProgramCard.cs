/*
 * Extends a bundle with one program card, which stays null until set.
 */
namespace EVVEVAN.Common.LinqToMU.Models {
    public class BundleWithProgramCard : Bundle {
        public ProgramCard ProgramCard { get; set; }
    }
}
