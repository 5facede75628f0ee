namespace ZalmeTor.CoreServerHosts
{
    /// <summary>
    /// Product IDs that the licence server knows the products by.
    /// </summary>
    public static class LicensingPlatform
    {
        public const int HIPAARealTimeServer = 15;
    }
}
