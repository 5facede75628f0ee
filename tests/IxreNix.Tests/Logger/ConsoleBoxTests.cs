/*
 * Tests ConsoleBox, which returns a JSON description of each box and, in debug mode, also draws
 * the box on the console. The first test parses the returned JSON and checks the Method name and
 * the field paths that RealTimeLogger reads back. The second redirects Console.Out to capture the
 * drawing and compares the exact borders and wrapped text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxreNix.Logger.ConsoleLog;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxreNix.Tests.Logger
{
    public class ConsoleBoxTests
    {
        /// <summary>
        /// One definition whose text has six letters; a maxContentWidth of 3 wraps it into "abc"
        /// and "def" when drawn.
        /// </summary>
        private static List<BoxDefinition> Definitions(int maxContentWidth = 0)
        {
            return new List<BoxDefinition>
            {
                new BoxDefinition { Word = new BoxItem { Text = "Key" }, Definition = new BoxItem { Text = "abcdef", Color = ConsoleColor.Cyan, MaxContentWidth = maxContentWidth } }
            };
        }

        /// <summary>
        /// Checks the JSON against what RealTimeLogger.LogTextJsonToHtml reads: its Method, and each
        /// field at path holding value (or only present, for a null value).
        /// </summary>
        private static void Check(string json, string method, params (string Path, object Value)[] fields)
        {
            var log = JObject.Parse(json);
            // Method names the overload as well as the box kind, for example ErrorListStrings
            // versus ErrorListBoxDefinitions.
            Assert.Equal(method, (string)log["Method"]);
            foreach (var field in fields)
            {
                // SelectToken takes paths such as "Strings[0]" or "BoxDefinitions[0].Word.Text".
                var token = log.SelectToken(field.Path);
                // The path is the failure message, so a failing assertion names the missing field.
                Assert.True(token != null && token.Type != JTokenType.Null, field.Path);
                if (field.Value != null)
                {
                    // The expected value's runtime type drives the conversion, so a ConsoleColor
                    // is compared as an enum, not as text.
                    Assert.Equal(field.Value, token.ToObject(field.Value.GetType()));
                }
            }

            // The log names the colour of every text it shows, so none may be missing.
            Assert.DoesNotContain(log.Descendants().OfType<JProperty>(), p => p.Name == "Color" && p.Value.Type == JTokenType.Null);
        }

        [Fact]
        public void EachBoxIsLoggedWithTheMethodAndFieldsRealTimeLoggerReads()
        {
            var strings = new List<string> { "line" };
            Check(ConsoleBox.ErrorBox("text"), "ErrorBox", ("Text", "text"));
            Check(ConsoleBox.InformationBox("text", false, "Information", false), "InformationBox", ("Text", "text"));
            Check(ConsoleBox.SuccessBox("text", false, "Success", 100, false), "SuccessBox", ("Text", "text"));
            Check(ConsoleBox.WarningBox("text", statusString: "Warning", borderLineLength: 125), "WarningBox", ("Text", "text"));
            // A null expected value checks only presence, so Title must be present and non-null
            // even when ShowTitle is false.
            Check(ConsoleBox.ErrorList(strings, false), "ErrorListStrings", ("ShowTitle", false), ("Title", null), ("Strings[0]", "line"));
            Check(ConsoleBox.ErrorList(strings, true, "Failed", false), "ErrorListStrings", ("ShowTitle", true), ("Title", "Failed"), ("Strings[0]", "line"));
            Check(ConsoleBox.InformationList(strings, false), "InformationListStrings", ("ShowTitle", false), ("Title", null), ("Strings[0]", "line"));
            Check(ConsoleBox.ErrorList(Definitions(), true, "Failed", false), "ErrorListBoxDefinitions", ("ShowTitle", true), ("Title", "Failed"),
                ("BoxDefinitions[0].Word.Text", "Key"), ("BoxDefinitions[0].Definition.Text", "abcdef"));
            Check(ConsoleBox.List(new List<BoxItem> { new BoxItem { Text = "item", Color = ConsoleColor.Red } }, ConsoleColor.DarkRed, 2), "ListBoxItems",
                ("BorderColor", ConsoleColor.DarkRed), ("BoxItems[0].Text", "item"), ("BoxItems[0].Color", ConsoleColor.Red));
            // TitleColor and BorderColor must be present, though their values are unchecked; the
            // word takes the Blue argument while the definition keeps its own Cyan.
            Check(ConsoleBox.List("Request", Definitions(), ConsoleColor.Blue, ConsoleColor.White, 2, 2, false), "ListDefinitionsTitle",
                ("Title", "Request"), ("TitleColor", null), ("BorderColor", null),
                ("BoxDefinitions[0].Word.Text", "Key"), ("BoxDefinitions[0].Word.Color", ConsoleColor.Blue), ("BoxDefinitions[0].Definition.Color", ConsoleColor.Cyan));
            Check(ConsoleBox.Single(Definitions()[0], ConsoleColor.DarkGray, 2, false), "SingleBoxDefinition",
                ("BorderColor", ConsoleColor.DarkGray), ("BoxDefinition.Word.Text", "Key"), ("BoxDefinition.Definition.Text", "abcdef"));
        }

        [Fact]
        public void DebugModeDrawsTheBoxOnTheConsoleAndOtherwiseNothing()
        {
            // Console.Out is process-wide, so it is saved here and restored in finally.
            var console = Console.Out;
            var drawn = new StringWriter();
            Console.SetOut(drawn);
            try
            {
                // None of these three calls is in debug mode, so the captured output stays empty.
                ConsoleBox.ErrorBox("quiet", false, "Error", false);
                ConsoleBox.List("Request", Definitions());
                ConsoleBox.HorizontalRuler(false, HorizontalRulerStyle.BoldLine, ConsoleColor.Green);
                Assert.Equal("", drawn.ToString());

                // With a border length of 20, the top line is the 11-character "┌─ Warning " plus
                // 10 dashes, and the bottom is a corner plus 20 dashes, 21 characters each.
                ConsoleBox.WarningBox("loud", true, "Warning", 20, true);
                // Padding 1 puts one space after the bar; the wrapped "def" is indented by 6
                // spaces, that is padding 1 plus the 3 letters of "Key" plus a 2-space gap.
                ConsoleBox.List("Request", Definitions(3), marginLeft: 0, padding: 1, debugMode: true);
                ConsoleBox.HorizontalRuler(true, HorizontalRulerStyle.DoubleLine, ConsoleColor.Green);
            }
            finally
            {
                Console.SetOut(console);
            }

            // Split on the platform newline, so each index matches one drawn line.
            var lines = drawn.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("┌─ Warning " + new string('─', 10), lines[0]);
            Assert.Equal("│ loud", lines[1]);
            Assert.Equal("└" + new string('─', 20), lines[2]);
            Assert.StartsWith("┌─ Request ─", lines[3]);
            Assert.Equal("│ Key  abc", lines[4]);
            Assert.Equal("│      def", lines[5]);
            Assert.StartsWith("└─", lines[6]);
            Assert.Matches("^═+$", lines[7]);
        }
    }
}
