/*
 * Declares an enum whose single member, OneWord, has value 1.
 */
namespace SelvaZa
{
    public enum EvneliaProtectEnum { OneWord = 1 }
}
