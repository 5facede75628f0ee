namespace IxreNix.CoreServerServices.Models
{
    /// <summary>
    /// CORE payload types, named as they travel in the envelope's PayloadType.
    /// </summary>
    public enum RealTimeTransactionType
    {
        X12_999_RetrievalRequest_005010X231A1,
        X12_999_Response_005010X231A1
    }
}
