namespace PeakRoulette
{
    /// <summary>
    /// Ordered from Error upward; RouletteLog compares the values as numbers.
    /// </summary>
    public enum RouletteLogLevel
    {
        Error,
        Warning,
        Info,
        Debug
    }
}
