/*
 * Tests ProgramLicense against a licence server that refuses every key, using the MemorySettings
 * and ListLog doubles. The tests cover the state after construction, keys already stored, the
 * validation image, the command-line abort path, and the registration dialog, which a WinForms
 * timer drives while it is shown modally. Validation has finished by the time the constructor
 * returns, so results are read directly.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using HIPAABase;
using HIPAABase.License;
using Xunit;

namespace IxreNix.Tests.HIPAABase
{
    public class ProgramLicenseTests
    {
        [Fact]
        public void RefusingServerLeavesTheProductUnlicensed()
        {
            var settings = new MemorySettings();
            var log = new ListLog();
            ProgramLicense license = TestLicense.Build(settings, log);

            // Validation has already completed within the constructor here, so the checks below
            // need no wait.
            Assert.True(license.MainLicenseValidationTask.IsCompleted);
            // Lv is the main licence and LvEdiExchange the add-on enabled by EDIExchange = true;
            // both end in the same refused evaluation state.
            foreach (LicenseValidator lv in new[] { license.Lv, license.LvEdiExchange })
            {
                Assert.False(lv.LicenseValid);
                Assert.False(lv.LicenseValidatedOnServer);
                Assert.True(lv.IsEvaluation);
                Assert.True(lv.NeedToShowFormLicense);
                Assert.Equal(0, lv.DaysRemain);
                Assert.True(lv.DefaultTrialKey);
            }
            // No feature counts as licensed, including those the features object switched on.
            Assert.False(license.CreateFilesIsLicensed || license.CreateImagesIsLicensed || license.DatabaseIsLicensed
                || license.ClaimEntryIsLicensed || license.EdiExchangeIsLicensed || license.Feature1_001IsLicensed
                || license.Feature1_002IsLicensed || license.Feature1_004IsLicensed || license.Feature1_008IsLicensed);
            // With no valid key, GetKey returns the evaluation text instead of a key.
            Assert.Equal("Evaluation version", license.GetKey());
            // Each licence keeps its state under its own names; only the server's answer is written.
            Assert.Equal("False", settings["Rev"]);
            Assert.Equal("False", settings["ExchangeRev"]);
            Assert.Null(settings["LastV"]);
            // The log line begins with the product name and names the trial key that was refused.
            Assert.Contains(log.Lines, l => l.StartsWith("HIPAA RealTime Server: The license server refused key " + TestLicense.TrialKey));
        }

        [Fact]
        public void StoredKeyAndValidationDatesDoNotPassTheCheck()
        {
            var settings = new MemorySettings();
            // LicenseModel holds the computer key and activation key joined by '|', stored
            // encrypted.
            settings.SetEncryptedValue("LicenseModel", "STORED-KEY|STORED-ACTIVATION");
            // A last-validation date of today and a maintenance date one year ahead; even so the
            // licence is invalid, and DaysWithoutValidation stays 0.
            settings["LastV"] = DateTime.Today.ToString("yyyy-MM-dd");
            settings["Maintenance"] = DateTime.Today.AddYears(1).ToString("yyyy-MM-dd");
            ProgramLicense license = TestLicense.Build(settings, new ListLog());

            Assert.Equal("STORED-KEY", license.ComputerKey);
            Assert.Equal("STORED-ACTIVATION", license.ActivationKey);
            Assert.False(license.Lv.LicenseValid);
            Assert.True(license.NeedToShowFormLicense);
            Assert.False(license.Lv.CurrentDayIsNotValidated);
            Assert.Equal(0, license.Lv.DaysWithoutValidation);
        }

        /// <summary>
        /// Empty stored keys with an empty trial key show no image and no tip; no stored keys with
        /// the trial key show the trial image; a computer key with an empty activation part shows
        /// the invalid image.
        /// </summary>
        [Theory]
        [InlineData("", "", "", "")]
        [InlineData(null, TestLicense.TrialKey, "trial", "Trial License")]
        [InlineData("STORED-KEY|", TestLicense.TrialKey, "no", "Invalid key")]
        public void ValidationImageFollowsTheLicenseState(string storedKeys, string trialKey, string imageName, string toolTip)
        {
            var settings = new MemorySettings();
            if (storedKeys != null)
            {
                settings.SetEncryptedValue("LicenseModel", storedKeys);
            }
            ProgramLicense license = TestLicense.Build(settings, new ListLog(), trialKey);

            // ShowValidationImage returns true in all three cases, and the text beside the image
            // stays empty.
            Assert.True(ProgramLicense.ShowValidationImage(license.Lv, out string image, out string text, out string textNearImage));
            Assert.Equal(imageName, image);
            Assert.Equal(toolTip, text);
            Assert.Equal("", textNearImage);
        }

        [Theory]
        [InlineData(null, "Registration key: " + TestLicense.TrialKey + " is not valid for registration ID: ")]
        [InlineData("STORED-KEY|STORED-ACTIVATION", "Activation key: STORED-ACTIVATION is not activated.")]
        public void CommandLineRunStopsWithoutLicense(string storedKeys, string firstLine)
        {
            var settings = new MemorySettings();
            if (storedKeys != null)
            {
                settings.SetEncryptedValue("LicenseModel", storedKeys);
            }
            // The licence logs to its own ListLog, so the new log below holds only what
            // CheckIncorrectLicenseInCmd writes.
            ProgramLicense license = TestLicense.Build(settings, new ListLog());
            var log = new ListLog();

            // True means the licence is not acceptable and the run must stop; the method writes
            // two lines and closes the log it is given.
            Assert.True(license.CheckIncorrectLicenseInCmd(log));
            Assert.StartsWith(firstLine, log.Lines[0]);
            // The second line starts with the validator's Status text, followed by the abort
            // notice, and mentions the refusal.
            Assert.StartsWith(license.Lv.Status() + Environment.NewLine + "Aborting at ", log.Lines[1]);
            Assert.Contains("refused", log.Lines[1]);
            Assert.True(log.Closed);
            // VolumeID is static and equals the machine id reported by LicenseValidator.
            Assert.False(string.IsNullOrEmpty(ProgramLicense.VolumeID));
            Assert.Equal(LicenseValidator.GetMachineID(), ProgramLicense.VolumeID);
        }

        [Fact]
        public void RegistrationDialogRegistersTheKeyAndReportsTheRefusal()
        {
            var settings = new MemorySettings();
            ProgramLicense license = TestLicense.Build(settings, new ListLog());
            string afterRegister = null, afterTrial = null, keyAfterTrial = null;

            // ShowFrmLicense blocks in a modal dialog, so a WinForms timer, ticking on the same UI
            // thread while the dialog pumps messages, finds the open form and operates it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.OfType<FrmLicenseRegistration>().FirstOrDefault();
                // The form may not be open on the first tick; the timer keeps ticking until it is.
                if (form == null) return;
                timer.Stop();
                // Searches all nested controls by name and requires exactly one match.
                Control Find(string name) => form.Controls.Find(name, true).Single();
                // The Register click that follows stores these typed keys even though the server
                // refuses them.
                Find("txtComputerKey").Text = "TYPED-KEY";
                Find("txtActivationKey").Text = "TYPED-ACTIVATION";
                ((Button)Find("btnRegister")).PerformClick();
                afterRegister = Find("lblStatus").Text;
                ((Button)Find("btnTrial")).PerformClick();
                // Trial returns to the default trial key, which the server also refuses, and shows
                // it as the current key.
                afterTrial = Find("lblStatus").Text;
                keyAfterTrial = Find("lblCurrentKey").Text;
                // Closing the form ends the modal loop, and ShowFrmLicense then returns Cancel.
                form.Close();
            };
            timer.Start();

            Assert.Equal(DialogResult.Cancel, license.ShowFrmLicense());
            Assert.StartsWith("The license server refused key TYPED-KEY ", afterRegister);
            // The typed keys persist in LicenseModel: they decrypt to the joined pair, while the
            // raw stored value differs.
            Assert.Equal("TYPED-KEY|TYPED-ACTIVATION", settings.GetEncryptedValue("LicenseModel"));
            Assert.NotEqual("TYPED-KEY|TYPED-ACTIVATION", settings["LicenseModel"]);
            Assert.StartsWith("The license server refused key " + TestLicense.TrialKey + " ", afterTrial);
            Assert.Equal(TestLicense.TrialKey, keyAfterTrial);
            Assert.False(license.Lv.LicenseValid);
        }
    }
}
