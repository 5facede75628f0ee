namespace IxreNix.Logger.ConsoleLog
{
    /// <summary>
    /// A word and its definition, shown side by side in a console box.
    /// </summary>
    public class BoxDefinition
    {
        /// <summary>
        /// The word (key) on the left.
        /// </summary>
        public BoxItem Word { get; set; }

        /// <summary>
        /// The definition (value) on the right.
        /// </summary>
        public BoxItem Definition { get; set; }
    }
}
