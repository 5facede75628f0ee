/*
 * Holds a partner's contact details; the row mapper also puts the local FTP user name and password
 * columns into UserName and Password.
 */
namespace IxreNix.BLL.Models.TradingPartner
{
    public class Contact
    {
        public string ContactName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public string Extension { get; set; }
        public string Fax { get; set; }
        public string eMail { get; set; }
    }
}
