/*
 * Icon kinds for HIPAA message boxes; license warnings pass None.
 */
namespace HIPAABase.Messages
{
    public enum HIPAAMessageIcons 
    {
        OK,
        Error,
        None,
        NoConnection,
        RevokedKey,
        Information,
        Question,
        Warning
    }
}
