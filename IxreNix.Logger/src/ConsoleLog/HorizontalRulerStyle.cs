/*
 * Enumerates four horizontal ruler styles with explicit values zero through three.
 */
namespace IxreNix.Logger.ConsoleLog
{
    public enum HorizontalRulerStyle
    {
        Diamonds = 0,
        BoldLine = 1,
        DoubleLine = 2,
        SingleLine = 3
    }
}
