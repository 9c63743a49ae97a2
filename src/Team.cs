/*
 * Two sides: Blue is 0 and Orange 1, stored in one byte.
 */
namespace CarSoccer
{
    public enum Team : byte
    {
        Blue,
        Orange
    }
}
