/*
 * Groups one trading partner's settings: flat name, address and status fields plus nested sections
 * for EDI identification, options, contact, encryption, core connection, remote FTP, folders and
 * claim limits. TradingPartnerService fills it from a TradingPartner row and turns it back into
 * update parameters by reading through the nested sections, so those sections must be non-null
 * when a partner is saved.
 */
using System;

namespace IxreNix.BLL.Models.TradingPartner
{
    public class TradingPartnerUtility : IDisposable
    {
        /// <summary>
        /// Creates every section up front, so the row mapper can assign sub-properties such as
        /// Options.Send997 directly; setting a section to null afterwards removes that guarantee.
        /// </summary>
        public TradingPartnerUtility()
        {
            EdiIdentification = new EDIIdentification();
            Options = new Options();
            Contact = new Contact();
            Encryption = new EncryptionDetails();
            Core = new Core();
            RemoteFTP = new RemoteFTP();
            Folders = new Folders();
            ClaimsLimitationOption = new ClaimsLimitationOption();
        }

        #region TradingPartner Attributes
        /// <summary>
        /// Filled from the TradingPartnerID column, but saving keys the update on
        /// EdiIdentification.ReceiverID, so changing only this property doesn't change which row is
        /// written.
        /// </summary>
        public string TradingPartnerId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string SendMethod { get; set; }

        public string SoapVersion { get; set; }

        public string Status { get; set; }

        // The email address of the trading partner 
        public string Email { get; set; }

        public string Type { get; set; }

        public string Fake { get; set; }

        #endregion TradingPartner Attributes


        public EDIIdentification EdiIdentification { get; set; }
        public Options Options { get; set; }
        public Contact Contact { get; set; }
        public EncryptionDetails Encryption { get; set; }
        public Core Core { get; set; }
        public RemoteFTP RemoteFTP { get; set; }
        public Folders Folders { get; set; }
        public ClaimsLimitationOption ClaimsLimitationOption { get; set; }

        public void Dispose()
        {

        }
    }

    public class ClaimsLimitationOption
    {
        public bool LimitClaimsPerInterchange { set; get; }
        public int ClaimsPerInterchange { set; get; }
        public bool LimitClaimsPerTransactionSet { set; get; }
        public int ClaimsPerTransactionSet { set; get; }
    }
}
