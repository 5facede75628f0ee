namespace HIPAABase
{
    /// <summary>
    /// The purpose of this interface is to force implementing cmdShell(provided by software vendors)
    /// to have a common method call when this product is not valid to run after license validation
    /// is not possible during product execution. Force it to stop execution.
    /// </summary>
    public interface ILicenseCmd
    {
        /// <summary>
        /// Called to stop the product once the license forbids further running; auto tells whether
        /// the stop was triggered automatically.
        /// </summary>
        void Stop(bool auto);
    }
}
