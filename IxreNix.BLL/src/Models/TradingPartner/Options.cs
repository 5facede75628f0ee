/*
 * Holds per-partner processing switches. The row mapper sets each one from a text column, true
 * only for "1" or for "Y" depending on the flag. None of them are included when a partner is
 * saved.
 */
namespace IxreNix.BLL.Models.TradingPartner
{
    public class Options
    {
        public bool Send997 { get; set; }

        public bool SendResults { get; set; }

        public bool NotifyReceive { get; set; }

        public bool NotifySend { get; set; }

        public bool RejectBadFiles { get; set; }

        // Create 277U
        public bool Create277U { get; set; }

        public bool SeparateClaims { get; set; }

        public bool ReceiveDateInBHT04 { get; set; }

        // Copy ST02 into BGN
        public bool CopyST02IntoBGN { get; set; }

        // Zip Payload
        public bool ZipPayload { get; set; }
        
        public bool AddCRLFAfterST { get; set; }
    }
}
