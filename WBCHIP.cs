/*
 * Declares an enumeration with one member, NCT6116, set to zero.
 */
namespace NMideroHwAccCtrl {
    /// <summary>
    /// An unassigned WBCHIP field defaults to zero, which is NCT6116.
    /// </summary>
    public enum WBCHIP { NCT6116=0 };

}
