using IxreNix.Common.License;
using Xunit;

namespace IxreNix.Tests.Common
{
    public class ProgramLicenseTests
    {
        /// <summary>
        /// The licence server (its stand-in) refuses every key, so a product runs as an evaluation
        /// that is not valid; the EDI Exchange add-on is validated only for products that have it.
        /// </summary>
        [Fact]
        public void RefusedLicenceIsAnInvalidEvaluationWithTheAddOnOnlyWhereTheProductHasIt()
        {
            using (var settings = new ProductRegistry())
            {
                ProgramLicense withAddOn = ProgramLicenseCreator.License275(null, settings);
                Assert.True(withAddOn.NeedToShowFormLicense);
                Assert.True(withAddOn.IsEvaluation);
                Assert.Equal(0, withAddOn.DaysRemain);
                Assert.False(withAddOn.DatabaseIsLicensed);
                Assert.Equal("Evaluation version", withAddOn.GetKey());
                Assert.True(withAddOn.EdiExchangeIsEvaluation);
                Assert.False(withAddOn.EdiExchangeIsLicensed);
                Assert.Equal("Evaluation version", withAddOn.GetEdiExchangeKey());

                ProgramLicense withoutAddOn = ProgramLicenseCreator.LicenseEDI(null, settings);
                Assert.Same(withoutAddOn, ProgramLicense.CurrentLicense);
                Assert.True(withoutAddOn.NeedToShowFormLicense);
                Assert.False(withoutAddOn.EdiExchangeIsEvaluation);
                Assert.Equal("", withoutAddOn.GetEdiExchangeKey());
            }
        }
    }
}
