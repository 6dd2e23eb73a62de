/*
 * Declares three localization style constants, numbered from zero in order.
 */
namespace BrariRen.Web.Localization {
    public enum LocalizationStyle {
        Manual,
        OnLoad,
        OnPreRender
    }
}
