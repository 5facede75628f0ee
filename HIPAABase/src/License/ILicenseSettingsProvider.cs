namespace HIPAABase.License
{
    /// <summary>
    /// Property contains Provider for user changes (method use <c>_interopSettings.Provider</c>)
    /// and 'for original' (method use <c>_interopSettings.ApplicationSettings</c>)
    /// </summary>
    public interface ILicenseSettingsProvider
    {
        /// <summary>
        /// Raw access to a setting by key; the typed readers below return the same values already
        /// converted.
        /// </summary>
        object this[string key] { get; set; }
        string StringValue(string settingsName);
        bool BooleanValue(string settingsName);
        int IntegerValue(string settingsName);
        /// <summary>
        /// Reads and writes values kept encrypted in settings, as opposed to the plain readers
        /// above.
        /// </summary>
        string GetEncryptedValue(string settingsName);
        void SetEncryptedValue(string settingsName, string value);
    }
}
