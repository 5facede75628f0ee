/*
 * Holds the remote FTP address, credentials, directories and folders, with Port kept as text. The
 * row mapper fills every field except FTPorSFTP, and none of these fields are saved.
 */
namespace IxreNix.BLL.Models.TradingPartner
{
    public class RemoteFTP
    {
        public string FTPorSFTP { get; set; }
        public string Archive { get; set; }
        public string FTP { get; set; }
        public string RemoteUser { get; set; }
        public string RemotePassword { get; set; }
        public string Port { get; set; }
        public string Put { get; set; }
        public string Get { get; set; }
        public string InboxFolder { get; set; }
        public string OutboxFolder { get; set; }
    }
}
