namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Art eines Termins; in der Datenbank als Kürzel gespeichert (siehe <see cref="ValueMappings.TerminArten" />).
    /// </summary>
    public enum TerminArt
    {
        Termin,
        Auswärtstermin,
        Auswärtstermin2,
        Rückruf,
        Memo,
        Frei1,
        Frei2,
        Frist,
        Wiedervorlage
    }
}
