namespace IxreNix.CoreServerServices.Models
{
    /// <summary>
    /// CORE processing modes, named as they travel in the envelope's ProcessingMode.
    /// </summary>
    public enum ProcessingModeType
    {
        Batch
    }
}
