/*
 * K, C, M and Y toner or ink colors with fixed, consecutive hex values.
 */
namespace Bralenix.ViewModels.ContentVMs
{
    public enum SupplyLevelType
    {
        TonerInkK = 0x31,
        TonerInkC = 0x32,
        TonerInkM = 0x33,
        TonerInkY = 0x34,
    }
}
