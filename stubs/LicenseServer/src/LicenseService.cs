// Stand-in for the maker's licence server, which can't be had here. No key is issued by this
// stand-in, so it ALWAYS refuses: every request gets a refusal that says which key was asked about.

namespace Stubs.LicenseServer
{
    /// <summary>
    /// The licence server's answer to one validation request.
    /// </summary>
    public class LicenseReply
    {
        public bool Valid { get; set; }
        public string Message { get; set; }
        public bool Revoked { get; set; }
        public bool Evaluation { get; set; }
        public bool Trial { get; set; }
        public int DaysRemain { get; set; }
        /// <summary>
        /// Licensed feature bits of set 0 (0x1, 0x2, 0x4, 0x8) and set 1.
        /// </summary>
        public int Features0 { get; set; }
        public int Features1 { get; set; }
        public System.DateTime? MaintenanceRenewalDate { get; set; }
    }

    /// <summary>
    /// Validates a product's key for one machine.
    /// </summary>
    public class LicenseService
    {
        public LicenseReply Validate(int productID, int majorVersion, int minorVersion, string computerKey, string activationKey, string machineID)
        {
            return new LicenseReply
            {
                Valid = false,
                Message = string.Format(
                    "The license server refused key {0} for product {1} version {2}.{3} on volume {4}: the key is not registered.",
                    computerKey, productID, majorVersion, minorVersion, machineID)
            };
        }
    }
}
