/*
 * Holds a partner's folder paths and file naming settings; only OutFolder and ProcessedFolder are
 * written back on save.
 */
namespace IxreNix.BLL.Models.TradingPartner
{
    public class Folders
    {
        public string OutFolder { get; set; }

        public string ProcessedFolder { get; set; }

        public string FilenamingScheme { get; set; }

        public string CustomFileNames { get; set; }

        public string EncryptFolder { get; set; }
    }
}
