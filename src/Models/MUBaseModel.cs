/*
 * Empty base class that Asset, Broadcast, Quality and other models derive from.
 */
namespace EVVEVAN.Common.LinqToMU.Models {
    public class MUBaseModel {
    }
}
