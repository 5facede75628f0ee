using System;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;
using IxreNix.BLL.Logger;
using IxreNix.CoreServerServices.Services;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Tests.BLL;
using Xunit;

namespace IxreNix.Tests.Services
{
    /// <summary>
    /// RealTime's transaction-log members on the local MariaDB. Outside WCF the constructor has no
    /// OperationContext, so the service object gets only the settings and logger it would build.
    /// </summary>
    public class TransLogTests : IDisposable
    {
        private readonly DBManager _manager = new DBManager(TradingPartnerServiceTests.Settings);
        private readonly string _id = "T" + Guid.NewGuid().ToString("N").Substring(0, 20);
        private readonly RealTime _service = Service();

        /// <summary>
        /// The service object as WCF would build it, with the settings and logger its constructor sets.
        /// </summary>
        internal static RealTime Service()
        {
            var service = (RealTime)FormatterServices.GetUninitializedObject(typeof(RealTime));
            typeof(RealTime).GetField("_dbSettings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(service, TradingPartnerServiceTests.Settings);
            typeof(RealTime).GetField("_rtLogger", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(service, new RealTimeLogger(TradingPartnerServiceTests.Settings));
            return service;
        }

        public void Dispose()
        {
            _manager.Update("DELETE FROM TRANS_LOG WHERE PayloadID = @Id", CommandType.Text, new[] { _manager.CreateParameter("Id", _id, DbType.String) });
        }

        private object Call(string name, params object[] arguments)
        {
            return Call(_service, name, arguments);
        }

        /// <summary>
        /// Calls a private member of the service; missing trailing arguments are null. Returns the
        /// arguments, out values filled in, and the result last.
        /// </summary>
        internal static object[] Call(RealTime service, string name, params object[] arguments)
        {
            var method = typeof(RealTime).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            Array.Resize(ref arguments, method.GetParameters().Length);
            var result = method.Invoke(service, arguments);
            Array.Resize(ref arguments, arguments.Length + 1);
            arguments[arguments.Length - 1] = result;
            return arguments;
        }

        [Fact]
        public void SavesForOneKeyAndPayloadFillOneRowThatErrorsAreReadFrom()
        {
            Call("SaveToTransLog", _id, _id, "", "", "", DateTime.Today, DateTime.Now.TimeOfDay, "", "", null, null, null, null);
            Call("SaveToTransLog", _id, _id, "", "", "", null, null, "", "", null, null, null, null, null, null, 1, "Time out", "Responder timed out after 30 seconds");
            Call("SaveToTransLog", "TP1*" + _id, _id, "TP1", "", "", null, null, "", "", null, null, null, null);

            var rows = _manager.GetDataTable("SELECT TRANSACTION_TYPE, PROCESS_DATE, ErrorCode FROM TRANS_LOG WHERE PayloadID = @Id ORDER BY ID", CommandType.Text, new[] { _manager.CreateParameter("Id", _id, DbType.String) }).Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal(DateTime.Today, rows[0]["PROCESS_DATE"]);
            Assert.Equal("Time out", rows[0]["ErrorCode"]);
            var errors = (object[])Call("GetErrorsFromTransLog", _id, null, null);
            Assert.Equal(new object[] { _id, "Time out", "Responder timed out after 30 seconds", true }, errors);
        }
    }
}
