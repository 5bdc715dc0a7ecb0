namespace PeakRoulette.Table
{
    /// <summary>Ausgang einer Runde fuer den lokalen Spieler.</summary>
    public enum RoundOutcome
    {
        NotPlaying,
        Lose,
        Win,
        BigWin,
        Jackpot,
        Cursed
    }
}
