/*
 * Holds independent on/off feature flags with public setters and no logic; every flag is false
 * until it is set. MainWindow passes a new ProgramFeatures to ProgramLicense, so there all flags
 * start false.
 */
namespace HIPAABase.License
{
    /// <summary>
    /// The features a product offers; the license decides which of them may be used.
    /// </summary>
    public class ProgramFeatures
    {
        public bool EDIExchange { get; set; }
        public bool Dashboard { get; set; }
        public bool Database { get; set; }
        public bool CreateFiles { get; set; }
        public bool CreateImages { get; set; }
        public bool RealTimeClient { get; set; }
        public bool HIPAAClaimEntry { get; set; }
        public bool ExcelImport { get; set; }
        public bool ExcelExport { get; set; }
        public bool Create277CA { get; set; }
        public bool Adjudication { get; set; }
        public bool CreateRequestsFrom837 { get; set; }
        public bool ClaimMasterDashboard { get; set; }
        public bool ClaimPaymentMasterDashboard { get; set; }
        public bool ClaimStatusCheckerDashboard { get; set; }
        public bool EnrollmentMasterDashboard { get; set; }
    }
}
