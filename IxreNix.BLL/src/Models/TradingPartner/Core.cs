/*
 * Holds a partner's core connection settings: credentials, SSL certificate and the realtime and
 * batch addresses read from the TradingPartner row. Saving writes back only the credentials and
 * the certificate.
 */
namespace IxreNix.BLL.Models.TradingPartner
{
    public class Core
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string SSLCertificate { get; set; }
        public string RTMimeAddr { get; set; }
        public string RTSoapAddr { get; set; }
        public string BatchMimeSub { get; set; }
        public string BatchMimeRe { get; set; }
        public string BatchSoapSub { get; set; }
        public string BatchSoapRe { get; set; }
    }
}
