namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Der Datenkontext über alle drei Datenbanken (Daten, Tabellen und Mail).
    /// </summary>
    public interface IEvvovioContext : IDatenContext, ITabellenContext, IMailContext
    {
    }
}
