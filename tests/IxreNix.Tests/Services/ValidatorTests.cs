/*
 * Tests the user-name/password validator and the client-certificate validator against a real
 * database. The constructor inserts a TradingPartner row whose ID, name and CORE user share one
 * random value, with a known password and the thumbprint of a freshly generated certificate.
 * Dispose deletes that row. xUnit creates a new instance for each test, so every test gets its own
 * row and certificate. The certificate test rejects two certificates: one that has expired, and
 * one that is valid but has a key the table does not know.
 */
using System;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using IxreNix.Common.Models;
using IxreNix.CoreServerServices.Validators;
using IxreNix.DAL.ADONET.Utils;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace IxreNix.Tests.Services
{
    /// <summary>
    /// The validators against a TradingPartner row in the database that RTConfig.xml names; the
    /// row has unique values and is removed afterwards.
    /// </summary>
    public class ValidatorTests : IDisposable
    {
        /// <summary>
        /// The "T" prefix plus 16 hex characters gives a 17-character ID that will not clash with
        /// existing partners or parallel runs.
        /// </summary>
        private readonly string _id = "T" + Guid.NewGuid().ToString("N").Substring(0, 16);
        private readonly X509Certificate2 _partnerCertificate = Certificate(DateTime.Now.AddYears(1));
        private readonly DBManager _dbManager;

        public ValidatorTests()
        {
            // RTConfig supplies the same connection settings the services use, so the validators
            // and this test see the same table.
            var config = RTConfig.Instance;
            _dbManager = new DBManager(new DatabaseSettings(config.DatabaseType, config.ServerIP, config.DSN, config.User, config.Password, config.Direct, config.PortOracle));
            // The single @Id value goes into TradingPartnerID, NAME and CoreUser, so the user-name
            // validator finds the row by this ID.
            _dbManager.Insert("INSERT INTO TradingPartner (TradingPartnerID, NAME, CoreUser, CorePassword, SoapSSLCertificate) VALUES (@Id, @Id, @Id, @Password, @Thumbprint)", CommandType.Text, new[]
            {
                _dbManager.CreateParameter("Id", _id, DbType.String),
                _dbManager.CreateParameter("Password", "s3cret", DbType.String),
                _dbManager.CreateParameter("Thumbprint", _partnerCertificate.Thumbprint, DbType.String)
            });
        }

        public void Dispose()
        {
            _dbManager.Update("DELETE FROM TradingPartner WHERE TradingPartnerID = @Id", CommandType.Text, new[] { _dbManager.CreateParameter("Id", _id, DbType.String) });
        }

        /// <summary>
        /// A self-signed certificate with a new key, valid for the two years up to notAfter.
        /// </summary>
        private static X509Certificate2 Certificate(DateTime notAfter)
        {
            var keys = new RsaKeyPairGenerator();
            // A 1024-bit key keeps generation fast; the tests only need a distinct key and
            // thumbprint.
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            // The serial comes from DateTime.Now.Ticks, so certificates made in the same test get
            // different serial numbers.
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            generator.SetIssuerDN(new X509Name("CN=IxreNix test"));
            generator.SetSubjectDN(new X509Name("CN=IxreNix test"));
            // The validity window runs from two years before notAfter to notAfter. With notAfter
            // set one day ago, the certificate expired yesterday.
            generator.SetNotBefore(notAfter.AddYears(-2));
            generator.SetNotAfter(notAfter);
            generator.SetPublicKey(pair.Public);
            // Only the DER encoding is loaded, so the resulting X509Certificate2 has no private
            // key.
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", pair.Private)).GetEncoded());
        }

        [Fact]
        public void UserPasswordAcceptsPartnerOnly()
        {
            var validator = new UserPasswordCustomValidator();

            // Validate returns nothing on success, so reaching the next line means the partner's
            // credentials were accepted.
            validator.Validate(_id, "s3cret");
            Assert.Equal("Password is incorrect!", Assert.Throws<FaultException>(() => validator.Validate(_id, "wrong")).Message);
            Assert.Equal("Username not found.", Assert.Throws<FaultException>(() => validator.Validate(_id + "x", "s3cret")).Message);
            Assert.Equal("NULL Username or Password", Assert.Throws<FaultException>(() => validator.Validate(_id, null)).Message);
        }

        [Fact]
        public void CertificateAcceptsPartnerOnly()
        {
            var validator = new ClientCertificateCustomValidator();

            validator.Validate(_partnerCertificate);
            // This certificate's thumbprint matches no row either, yet the message reports expiry,
            // so expiry is reported before the thumbprint lookup.
            Assert.Equal("Certificate validation failed: certificate has expired.", Assert.Throws<FaultException>(() => validator.Validate(Certificate(DateTime.Now.AddDays(-1)))).Message);
            // This certificate is in date but has a new key, so its thumbprint differs from the
            // stored one and it fails with the general message.
            Assert.Equal("Certificate validation failed!", Assert.Throws<FaultException>(() => validator.Validate(Certificate(DateTime.Now.AddYears(1)))).Message);
        }
    }
}
