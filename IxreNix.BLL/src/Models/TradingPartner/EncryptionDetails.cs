/*
 * Holds the encryption algorithm and certificate ID read from a partner's row.
 */
namespace IxreNix.BLL.Models.TradingPartner
{
    public class EncryptionDetails
    {
        //For encoding  (PGP/encryption) 
        public string PGPorEncryption { get; set; }

        public string Certificate { get; set; }
    }
}
