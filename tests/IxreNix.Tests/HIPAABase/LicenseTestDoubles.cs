/*
 * Test doubles for the licensing code: an in-memory ILicenseSettingsProvider, an ILogUtil that
 * records each message in a list, and a factory that builds a ProgramLicense wired to both. Tests
 * inspect what the license stored in MemorySettings and what it reported through ListLog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using HIPAABase;
using HIPAABase.License;

namespace IxreNix.Tests.HIPAABase
{
    /// <summary>
    /// Settings kept in memory; encrypted values go through EncryptionUtil as the product's
    /// providers do.
    /// </summary>
    internal class MemorySettings : ILicenseSettingsProvider
    {
        /// <summary>
        /// Public so tests can seed or inspect raw stored values, with encrypted ones kept in their
        /// encrypted form.
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public object this[string key]
        {
            // A missing key reads as null instead of throwing.
            get => this.Values.TryGetValue(key, out object value) ? value : null;
            set => this.Values[key] = value;
        }

        /// <summary>
        /// Missing keys become an empty string, so BooleanValue gives false and IntegerValue gives
        /// 0 for them.
        /// </summary>
        public string StringValue(string settingsName) => this[settingsName]?.ToString() ?? "";
        public bool BooleanValue(string settingsName) => bool.TryParse(this.StringValue(settingsName), out bool value) && value;
        public int IntegerValue(string settingsName) => int.TryParse(this.StringValue(settingsName), out int value) ? value : 0;
        /// <summary>
        /// SetEncryptedValue stores the encrypted form and this decrypts it again; tests check that
        /// the raw entry differs from the plain text.
        /// </summary>
        public string GetEncryptedValue(string settingsName) => EncryptionUtil.GetEncryptedString(this.StringValue(settingsName));
        public void SetEncryptedValue(string settingsName, string value) => this[settingsName] = EncryptionUtil.SetEncryptedString(value);
    }

    /// <summary>
    /// A command-line log that keeps what it is told.
    /// </summary>
    internal class ListLog : ILogUtil
    {
        public readonly List<string> Lines = new List<string>();
        public bool Closed;

        /// <summary>
        /// Always false, marking this log as not running in UI mode.
        /// </summary>
        public bool UIMode => false;
        public void CloseLogFile() => this.Closed = true;
        /// <summary>
        /// Records the text and answers OK, as if the user had acknowledged the message.
        /// </summary>
        public DialogResult ErrorMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            this.Lines.Add(text);
            return DialogResult.OK;
        }
        public void ErrorMessage(string text) => this.Lines.Add(text);
        public void ErrorMessage(string text, string caption) => this.Lines.Add(text);
        /// <summary>
        /// Only the exception's message is kept.
        /// </summary>
        public void ErrorMessage(Exception ex) => this.Lines.Add(ex.Message);
        public void LogEvent(string message) => this.Lines.Add(message);
        public void Wipe() => this.Lines.Clear();
    }

    internal static class TestLicense
    {
        public const string TrialKey = "YOUR_LICENSE_KEY";

        /// <summary>
        /// Builds the license as the RealTime Server does, with the EDI Exchange add-on offered.
        /// </summary>
        public static ProgramLicense Build(MemorySettings settings, ListLog log, string trialKey = TrialKey)
        {
            // The trial key is a parameter so a test can pass an empty one.
            return new ProgramLicense(15, "HIPAA RealTime Server", "", 1, 0, "",
                "{00000000-0000-0000-0000-000000000000}", "YOUR_PRODUCT_KEY", trialKey,
                new ProgramFeatures { EDIExchange = true, Database = true, CreateFiles = true, CreateImages = true },
                log, settings);
        }
    }
}
