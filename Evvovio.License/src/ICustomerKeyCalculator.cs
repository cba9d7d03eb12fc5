namespace Evvovio.License
{
    /// <summary>
    /// Calculates the customer key of an installation.
    /// </summary>
    public interface ICustomerKeyCalculator
    {
        /// <summary>
        /// Gets the customer key.
        /// </summary>
        string GetCustomerKey();
    }
}
