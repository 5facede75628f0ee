namespace IxreNix.Common.Utils
{
    /// <summary>
    /// UniData delimiters.
    /// </summary>
    public static class Unidata
    {
        /// <summary>
        /// The value mark (char 253), separating the values of one field.
        /// </summary>
        public const string VM = "\u00FD";
    }
}
