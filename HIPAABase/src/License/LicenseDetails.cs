namespace HIPAABase.License
{
    /// <summary>
    /// What a product's license is validated for: the product, its version, its trial key, the
    /// features it offers and where the license state is kept.
    /// </summary>
    public class LicenseDetails
    {
        public LicenseDetails(
            int productID,
            string productName,
            string productCode,
            int majorVersion,
            int minorVersion,
            string encriptionKey,
            string persistenceKey,
            string publicKey,
            string trialKey,
            ProgramFeatures features,
            ILicenseSettingsProvider settingsProvider)
        {
            this.ProductID = productID;
            this.ProductName = productName;
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
            this.TrialKey = trialKey;
            this.Features = features;
            this.SettingsProvider = settingsProvider;
        }

        public int ProductID { get; }
        public string ProductName { get; }
        public int MajorVersion { get; }
        public int MinorVersion { get; }
        public string TrialKey { get; }
        public ProgramFeatures Features { get; }
        public ILicenseSettingsProvider SettingsProvider { get; }
    }
}
