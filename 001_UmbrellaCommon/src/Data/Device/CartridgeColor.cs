/*
 * Cartridge colors are numbered from 1, so default(CartridgeColor), which is 0, matches no member.
 */
namespace Umbrella.Common.Data.Device
{
    public enum CartridgeColor
    {
        Black = 1,
        Yellow = 2,
        Cyan = 3,
        Magenta = 4
    }
}
