/*
 * Plain holder for one log entry; all four values are kept as unvalidated strings.
 */
namespace IxreNix.BLL.Logger.Models
{
    public class RealTimeLogItem
    {
        public string PayloadId { get; set; }
        public string LogText { get; set; }
        public string WrittenAt { get; set; }
        public string WrittenOn { get; set; }
    }
}
