/*
 * Holds the identifiers and ISA authorization and security values for a partner's EDI exchanges.
 * ReceiverID carries the TradingPartnerID column and is the key used when saving. The four Source
 * fields are read from the row but are not among the saved parameters, so edits to them don't
 * persist.
 */
namespace IxreNix.BLL.Models.TradingPartner
{
    public class EDIIdentification
    {
        public string AssignedID { get; set; }
        public string EDINo { get; set; }
        public string ISA01AuthInfoQualifier { get; set; }
        public string ISA02AuthInfo { get; set; }
        public string ISA03SecurityInfoQualifier { get; set; }
        public string ISA04SecurityInfo { get; set; }
        public string ReceiverAppCode { get; set; }
        public string ReceiverID { get; set; }
        public string ReceiverIDQualifier { get; set; }
        public string SenderAppCode { get; set; }
        public string SourceEntityID { get; set; }
        public string SourceID { get; set; }
        public string SourceIDQualifier { get; set; }
        public string SourceName { get; set; }
        public string Version4010or5010 { get; set; }
    }
}
