/*
 * Exercises TradingPartnerService and the send log against a live MariaDB database. The
 * constructor inserts a partner row keyed by a fresh random id, each test reads or writes through
 * the service, and Dispose removes the partner and send-log rows with that id and closes the
 * service connection. A DBManager runs the raw setup and cleanup SQL while the service is the
 * object under test, and both use the shared Settings. Failures surface through the service's
 * AnyErrors and LastError rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DynamicArrayNamespace;
using IxreNix.BLL.Logger;
using IxreNix.BLL.Services;
using IxreNix.DAL.ADONET.Utils;
using Xunit;

namespace IxreNix.Tests.BLL
{
    /// <summary>
    /// TradingPartnerService on the local MariaDB; each test works on a partner and send-log row of
    /// its own id and deletes them.
    /// </summary>
    public class TradingPartnerServiceTests : IDisposable
    {
        /// <summary>
        /// Internal so other test classes in the assembly, such as BatchOperationTests, reuse these
        /// connection settings.
        /// </summary>
        internal static readonly DatabaseSettings Settings = new DatabaseSettings("MySQL", "127.0.0.1", "ixrenix", "ixrenix", "ixrenix", true, "");
        private readonly DBManager _manager = new DBManager(Settings);
        private readonly TradingPartnerService _service = new TradingPartnerService(Settings);
        /// <summary>
        /// 'T' plus the first 20 hex digits of a GUID gives a 21-character id, fresh for each test
        /// because xUnit builds a new class instance per test.
        /// </summary>
        private readonly string _id = "T" + Guid.NewGuid().ToString("N").Substring(0, 20);

        public TradingPartnerServiceTests()
        {
            // The name is stored in lower case and CoreUser is set to the partner's own id; the
            // name and user tests below rely on both.
            _manager.Insert("INSERT INTO TradingPartner (TradingPartnerID, NAME, CoreUser) VALUES (@Id, 'acme', @Id)", CommandType.Text, IdParameter());
        }

        public void Dispose()
        {
            // Runs after every test, including GetSaveAndDeleteAPartner, which has already removed
            // the partner row, so this delete may match nothing.
            _manager.Update("DELETE FROM TradingPartner WHERE TradingPartnerID = @Id", CommandType.Text, IdParameter());
            _manager.Update("DELETE FROM SEND_LOG WHERE ID = @Id", CommandType.Text, IdParameter());
            _service.CloseConnection();
        }

        private IDbDataParameter[] IdParameter()
        {
            // Builds a new parameter array on every call, so no parameter object is shared between
            // commands.
            return new[] { _manager.CreateParameter("Id", _id, DbType.String) };
        }

        private DynamicArray SendLogRecord()
        {
            var record = new DynamicArray();
            // A key made of "PL" and the id, then the id, then the type, date, time, file name and
            // two more values that the send-log HTML repeats as given.
            string[] fields = { "PL" + _id, _id, "270", "2026-01-02", "10:20:30", "in.x12", "000000001", "1" };
            for (int i = 0; i < fields.Length; i++)
            {
                // DynamicArray fields are numbered from 1, so array index i goes to field i + 1.
                record.Field(i + 1).StringValue = fields[i];
            }
            return record;
        }

        [Fact]
        public void GetSaveAndDeleteAPartner()
        {
            var partner = _service.GetTradingPartner(_id);
            // Stored as "acme" and read back as "ACME", so GetTradingPartner upper-cases the name.
            Assert.Equal("ACME", partner.Name);

            partner.City = "Springfield";
            Assert.True(_service.SaveRecordTradingPartner(partner));
            Assert.Equal("Springfield", _service.GetTradingPartner(_id).City);

            Assert.True(_service.DeleteTradingPartner(_id));
            // Once the partner is deleted, GetTradingPartner returns null rather than throwing.
            Assert.Null(_service.GetTradingPartner(_id));
            Assert.False(_service.AnyErrors);
        }

        [Fact]
        public void UserExistsOnlyForPartnersNotExcluded()
        {
            // The list names partners to leave out; CoreUser equals _id, so the user is found
            // unless this partner is the one excluded.
            Assert.True(_service.DoesUserExistForOtherTradingPartners(new List<string> { "OTHER" }, _id));
            Assert.False(_service.DoesUserExistForOtherTradingPartners(new List<string> { _id }, _id));
        }

        [Fact]
        public void SendLogRowIsShownInTheSendLog()
        {
            Assert.True(_service.WriteInSendLog(_id, SendLogRecord()));

            // Only the second search argument is given; all other criteria are null.
            string html = new RealTimeLogger(Settings).SearchSendLogHtml(null, _id, null, null, null);
            // The date cell uses the current culture's short date form, so the expected row is
            // built with ToShortDateString.
            Assert.Contains("<td>PL" + _id + "</td><td>" + _id + "</td><td>270</td><td>" + new DateTime(2026, 1, 2).ToShortDateString() +
                "</td><td>10:20:30</td><td>in.x12</td><td>000000001</td><td>1</td></tr>", html);
        }

        [Fact]
        public void FailureIsReportedThroughAnyErrorsAndLastError()
        {
            Assert.True(_service.WriteInSendLog(_id, SendLogRecord()));
            Assert.False(_service.AnyErrors);

            // The second write of the same record is refused as a duplicate, so it returns false
            // and LastError holds the database message.
            Assert.False(_service.WriteInSendLog(_id, SendLogRecord()));
            Assert.True(_service.AnyErrors);
            Assert.Contains("Duplicate", _service.LastError);
        }
    }
}
