using System;

namespace IxreNix.Logger.ConsoleLog
{
    /// <summary>
    /// A piece of text in a console box, with its colour and layout.
    /// </summary>
    public class BoxItem
    {
        /// <summary>
        /// Text shown.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Colour of the text; when not set, the box gives it its own colour.
        /// </summary>
        public ConsoleColor? Color { get; set; }

        /// <summary>
        /// Width at which the text wraps on the console; 0 wraps at the box width.
        /// </summary>
        public int MaxContentWidth { get; set; }

        /// <summary>
        /// Spaces written before the text.
        /// </summary>
        public int Padding { get; set; }
    }
}
