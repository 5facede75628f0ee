using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace IxreNix.Logger.ConsoleLog
{
    /// <summary>
    /// Boxes of text for the real-time log. Each method returns its box as JSON log text whose
    /// Method names the kind of box; in debug mode it also draws the box on the console.
    /// </summary>
    public static class ConsoleBox
    {
        private const int DefaultLineLength = 100;
        private static readonly object ConsoleLock = new object();

        /// <summary>
        /// Draws a horizontal ruler on the console in debug mode.
        /// </summary>
        public static void HorizontalRuler(bool debugMode, HorizontalRulerStyle style, ConsoleColor color)
        {
            if (debugMode)
            {
                lock (ConsoleLock)
                {
                    var foreground = Console.ForegroundColor;
                    // One character per style, in the order of the style's value.
                    Write(new string("♦━═─"[(int)style], DefaultLineLength) + Environment.NewLine, color);
                    Console.ForegroundColor = foreground;
                }
            }
        }

        /// <summary>
        /// An error message (Method ErrorBox).
        /// </summary>
        public static string ErrorBox(string text, bool showTitle = false, string statusString = "Error", int borderLineLength = DefaultLineLength, bool debugMode = false)
        {
            return Box("ErrorBox", ConsoleColor.Red, ConsoleColor.DarkRed, text, showTitle, statusString, borderLineLength, debugMode);
        }

        /// <summary>
        /// An error message (Method ErrorBox) in a box of the default width.
        /// </summary>
        public static string ErrorBox(string text, bool showTitle, string statusString, bool debugMode)
        {
            return ErrorBox(text, showTitle, statusString, DefaultLineLength, debugMode);
        }

        /// <summary>
        /// An information message (Method InformationBox).
        /// </summary>
        public static string InformationBox(string text, bool showTitle = false, string statusString = "Information", int borderLineLength = DefaultLineLength, bool debugMode = false)
        {
            return Box("InformationBox", ConsoleColor.Cyan, ConsoleColor.DarkCyan, text, showTitle, statusString, borderLineLength, debugMode);
        }

        /// <summary>
        /// An information message (Method InformationBox) in a box of the default width.
        /// </summary>
        public static string InformationBox(string text, bool showTitle, string statusString, bool debugMode)
        {
            return InformationBox(text, showTitle, statusString, DefaultLineLength, debugMode);
        }

        /// <summary>
        /// A success message (Method SuccessBox).
        /// </summary>
        public static string SuccessBox(string text, bool showTitle = false, string statusString = "Success", int borderLineLength = DefaultLineLength, bool debugMode = false)
        {
            return Box("SuccessBox", ConsoleColor.Green, ConsoleColor.DarkGreen, text, showTitle, statusString, borderLineLength, debugMode);
        }

        /// <summary>
        /// A success message (Method SuccessBox) in a box of the default width.
        /// </summary>
        public static string SuccessBox(string text, bool showTitle, string statusString, bool debugMode)
        {
            return SuccessBox(text, showTitle, statusString, DefaultLineLength, debugMode);
        }

        /// <summary>
        /// A warning message (Method WarningBox).
        /// </summary>
        public static string WarningBox(string text, bool showTitle = false, string statusString = "Warning", int borderLineLength = DefaultLineLength, bool debugMode = false)
        {
            return Box("WarningBox", ConsoleColor.Yellow, ConsoleColor.DarkYellow, text, showTitle, statusString, borderLineLength, debugMode);
        }

        /// <summary>
        /// A warning message (Method WarningBox) in a box of the default width.
        /// </summary>
        public static string WarningBox(string text, bool showTitle, string statusString, bool debugMode)
        {
            return WarningBox(text, showTitle, statusString, DefaultLineLength, debugMode);
        }

        /// <summary>
        /// Error lines without a title (Method ErrorListStrings).
        /// </summary>
        public static string ErrorList(List<string> strings, bool debugMode)
        {
            return ErrorList(strings, false, "Error", debugMode);
        }

        /// <summary>
        /// Error lines (Method ErrorListStrings).
        /// </summary>
        public static string ErrorList(List<string> strings, bool showTitle, string statusString, bool debugMode)
        {
            return StringList("ErrorListStrings", ConsoleColor.Red, ConsoleColor.DarkRed, strings, showTitle, statusString, debugMode);
        }

        /// <summary>
        /// Error words and definitions (Method ErrorListBoxDefinitions).
        /// </summary>
        public static string ErrorList(List<BoxDefinition> boxDefinitions, bool showTitle, string statusString, bool debugMode)
        {
            Colour(boxDefinitions, ConsoleColor.DarkGray, ConsoleColor.Red);
            if (debugMode)
            {
                Draw(showTitle ? statusString : null, ConsoleColor.Red, ConsoleColor.DarkRed, 0, 1, DefaultLineLength, boxDefinitions);
            }

            return JsonConvert.SerializeObject(new { Method = "ErrorListBoxDefinitions", ShowTitle = showTitle, Title = statusString, BoxDefinitions = boxDefinitions });
        }

        /// <summary>
        /// Information lines without a title (Method InformationListStrings).
        /// </summary>
        public static string InformationList(List<string> strings, bool debugMode)
        {
            return StringList("InformationListStrings", ConsoleColor.Cyan, ConsoleColor.DarkCyan, strings, false, "Information", debugMode);
        }

        /// <summary>
        /// Items in a border of the given colour (Method ListBoxItems).
        /// </summary>
        public static string List(List<BoxItem> boxItems, ConsoleColor borderColor, int marginLeft, bool debugMode = false)
        {
            boxItems.ForEach(item => item.Color = item.Color ?? ConsoleColor.White);
            if (debugMode)
            {
                Draw(null, ConsoleColor.White, borderColor, marginLeft, 1, DefaultLineLength, Rows(boxItems));
            }

            return JsonConvert.SerializeObject(new { Method = "ListBoxItems", BorderColor = borderColor, BoxItems = boxItems });
        }

        /// <summary>
        /// Words and definitions under a title (Method ListDefinitionsTitle); words and
        /// definitions without a colour take keyColor and valueColor.
        /// </summary>
        public static string List(string title, List<BoxDefinition> boxDefinitions, ConsoleColor keyColor = ConsoleColor.DarkGray, ConsoleColor valueColor = ConsoleColor.White, int marginLeft = 0, int padding = 0, bool debugMode = false)
        {
            Colour(boxDefinitions, keyColor, valueColor);
            if (debugMode)
            {
                Draw(title, ConsoleColor.White, ConsoleColor.DarkGray, marginLeft, padding, DefaultLineLength, boxDefinitions);
            }

            return JsonConvert.SerializeObject(new { Method = "ListDefinitionsTitle", Title = title, TitleColor = ConsoleColor.White, BorderColor = ConsoleColor.DarkGray, BoxDefinitions = boxDefinitions });
        }

        /// <summary>
        /// One word and definition in a border of the given colour (Method SingleBoxDefinition).
        /// </summary>
        public static string Single(BoxDefinition boxDefinition, ConsoleColor borderColor, int marginLeft, bool debugMode)
        {
            var rows = new List<BoxDefinition> { boxDefinition };
            Colour(rows, ConsoleColor.DarkGray, ConsoleColor.White);
            if (debugMode)
            {
                Draw(null, ConsoleColor.White, borderColor, marginLeft, 1, DefaultLineLength, rows);
            }

            return JsonConvert.SerializeObject(new { Method = "SingleBoxDefinition", BorderColor = borderColor, BoxDefinition = boxDefinition });
        }

        private static string Box(string method, ConsoleColor color, ConsoleColor borderColor, string text, bool showTitle, string statusString, int borderLineLength, bool debugMode)
        {
            if (debugMode)
            {
                Draw(showTitle ? statusString : null, color, borderColor, 0, 1, borderLineLength, Rows(new[] { new BoxItem { Text = text, Color = color } }));
            }

            return JsonConvert.SerializeObject(new { Method = method, Text = text });
        }

        private static string StringList(string method, ConsoleColor color, ConsoleColor borderColor, List<string> strings, bool showTitle, string statusString, bool debugMode)
        {
            if (debugMode)
            {
                Draw(showTitle ? statusString : null, color, borderColor, 0, 1, DefaultLineLength, Rows(strings.Select(text => new BoxItem { Text = text, Color = color })));
            }

            return JsonConvert.SerializeObject(new { Method = method, ShowTitle = showTitle, Title = statusString, Strings = strings });
        }

        /// <summary>
        /// Gives words and definitions that have no colour the key and value colours.
        /// </summary>
        private static void Colour(List<BoxDefinition> boxDefinitions, ConsoleColor keyColor, ConsoleColor valueColor)
        {
            foreach (var boxDefinition in boxDefinitions)
            {
                boxDefinition.Word.Color = boxDefinition.Word.Color ?? keyColor;
                boxDefinition.Definition.Color = boxDefinition.Definition.Color ?? valueColor;
            }
        }

        private static List<BoxDefinition> Rows(IEnumerable<BoxItem> boxItems)
        {
            return boxItems.Select(item => new BoxDefinition { Definition = item }).ToList();
        }

        /// <summary>
        /// Draws rows of an optional word and a definition inside a border width characters wide;
        /// definitions wrap at their MaxContentWidth, else at the border.
        /// </summary>
        private static void Draw(string title, ConsoleColor titleColor, ConsoleColor borderColor, int marginLeft, int padding, int width, List<BoxDefinition> rows)
        {
            var margin = new string(' ', marginLeft);
            var keyWidth = rows.Select(row => row.Word == null ? 0 : (row.Word.Text ?? "").Length + 2).DefaultIfEmpty(0).Max();
            lock (ConsoleLock)
            {
                var foreground = Console.ForegroundColor;
                Write(margin + "┌─", borderColor);
                Write(title == null ? "" : " " + title + " ", titleColor);
                Write(new string('─', Math.Max(1, width - 1 - (title == null ? 0 : title.Length + 2))) + Environment.NewLine, borderColor);
                foreach (var row in rows)
                {
                    var key = row.Word?.Text ?? "";
                    var valueWidth = row.Definition.MaxContentWidth > 0 ? row.Definition.MaxContentWidth : Math.Max(1, width - padding - keyWidth);
                    foreach (var line in Wrap(new string(' ', row.Definition.Padding) + row.Definition.Text, valueWidth))
                    {
                        Write(margin + "│" + new string(' ', padding), borderColor);
                        Write(key.PadRight(keyWidth), row.Word?.Color ?? foreground);
                        Write(line + Environment.NewLine, row.Definition.Color ?? foreground);
                        key = "";
                    }
                }

                Write(margin + "└" + new string('─', width) + Environment.NewLine, borderColor);
                Console.ForegroundColor = foreground;
            }
        }

        private static IEnumerable<string> Wrap(string text, int width)
        {
            foreach (var line in text.Replace("\r", "").Split('\n'))
            {
                for (var start = 0; start == 0 || start < line.Length; start += width)
                {
                    yield return line.Substring(start, Math.Min(width, line.Length - start));
                }
            }
        }

        private static void Write(string text, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.Write(text);
        }
    }
}
