/*
 * Calls RealTime's batch submission, receipt confirmation, results retrieval and real-time
 * responder operations directly on the service object, with private operations reached through
 * TransLogTests.Call. Responders are generated shell scripts in a temporary folder and are set
 * through the shared RTConfig.Instance. Its EligibilityResponder and ProcessWaitTimeout are saved
 * at construction and restored in Dispose. TRANS_LOG rows and inbox files carrying the test's id
 * are removed afterwards, together with the folder.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using IxreNix.Common.Models;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using IxreNix.CoreServerServices.Services;
using IxreNix.DAL.ADONET.Utils;
using IxreNix.Tests.BLL;
using Xunit;

namespace IxreNix.Tests.Services
{
    /// <summary>
    /// RealTime's batch and responder operations, called on the service object as WCF would call
    /// them, with responders that are shell scripts in a folder of the test's own.
    /// </summary>
    public class BatchOperationTests : IDisposable
    {
        // 53 characters with its line breaks, 45 without.
        private const string Payload = "ST*278*0001~\r\nHL*1**20*1~\r\nNM1*X3*2*CLINICA~\r\nSE*4~\r\n";
        /// <summary>
        /// Reuses the connection settings of TradingPartnerServiceTests for the setup and cleanup
        /// SQL.
        /// </summary>
        private readonly DBManager _manager = new DBManager(TradingPartnerServiceTests.Settings);
        /// <summary>
        /// 'B' plus 20 hex digits of a GUID; it serves as PayloadID and appears in inbox file
        /// names, so cleanup can find this test's rows and files.
        /// </summary>
        private readonly string _id = "B" + Guid.NewGuid().ToString("N").Substring(0, 20);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "IxreNixBatch" + Guid.NewGuid().ToString("N"));
        private readonly RealTime _service = TransLogTests.Service();
        /// <summary>
        /// The shared configuration values that tests overwrite, kept here so Dispose can put them
        /// back.
        /// </summary>
        private readonly string _eligibilityResponder = RTConfig.Instance.EligibilityResponder;
        private readonly int _processWaitTimeout = RTConfig.Instance.ProcessWaitTimeout;

        public BatchOperationTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            RTConfig.Instance.EligibilityResponder = _eligibilityResponder;
            RTConfig.Instance.ProcessWaitTimeout = _processWaitTimeout;
            _manager.Update("DELETE FROM TRANS_LOG WHERE PayloadID = @Id", CommandType.Text, new[] { _manager.CreateParameter("Id", _id, DbType.String) });
            // Batch submission writes the payload to the inbox under a name containing the id, so
            // a wildcard on the id finds it.
            foreach (var file in Directory.GetFiles(RTConfig.Instance.Inbox, "*" + _id + "*"))
            {
                File.Delete(file);
            }
            // The recursive delete also removes the generated scripts and their .done marker
            // files.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// An executable script that runs the given shell commands; "$0" is its own path.
        /// </summary>
        private string Responder(string commands)
        {
            string path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".sh");
            // Unix line ends after the shebang, so /bin/sh reads the script as written.
            File.WriteAllText(path, "#!/bin/sh\n" + commands + "\n");
            // The script must be executable to run as a responder; WaitForExit ensures the mode
            // change has finished before the path is returned.
            Process.Start("chmod", "+x " + path).WaitForExit();
            return path;
        }

        // More output and error than a pipe holds; "$0.done" is made only when all of it was taken.
        private const string ChattyCommands = "yes | head -c 200000 && yes | head -c 200000 >&2 && touch \"$0.done\"";

        /// <summary>
        /// Inserts a TRANS_LOG row keyed by the test's PayloadID, setting only the transaction type
        /// and the response file besides it.
        /// </summary>
        private void SaveTransLog(string transactionType, string responseFile)
        {
            _manager.Insert("INSERT INTO TRANS_LOG (TRANSACTION_TYPE, PayloadID, ResponseFile) VALUES (@Type, @Id, @File)", CommandType.Text, new[]
            {
                _manager.CreateParameter("Type", transactionType, DbType.String),
                _manager.CreateParameter("Id", _id, DbType.String),
                _manager.CreateParameter("File", responseFile, DbType.String)
            });
        }

        [Fact]
        public void BatchSubmissionWritesThePayloadAndStartsTheResponder()
        {
            // The chained assignment sets the shared responder and keeps its path, so the test can
            // look for the .done marker.
            string responder = RTConfig.Instance.EligibilityResponder = Responder(ChattyCommands);

            // The payload goes in as UTF-8 bytes; the receipt comes back while the responder may
            // still be running, hence the wait below.
            var response = _service.GenericBatchSubmission(new BatchSubmitTransactionRequest(new COREEnvelopeBatchSubmission
            {
                PayloadType = "X12_270_Request_005010X279A1", ProcessingMode = "Batch", PayloadID = _id, TimeStamp = "2026-12-14T10:00:00",
                SenderID = "TP1", ReceiverID = "IXRENIXRTS", CORERuleVersion = "2.2.0", Payload = Encoding.UTF8.GetBytes(Payload)
            })).COREEnvelopeBatchSubmissionResponse;

            Assert.Equal("X12_BatchReceiptConfirmation", response.PayloadType);
            // The inbox file name starts with the sender, then the payload id and an underscore;
            // exactly one such file must exist, holding the payload unchanged, line breaks
            // included.
            Assert.Equal(Payload, File.ReadAllText(Directory.GetFiles(RTConfig.Instance.Inbox, "TP1_" + _id + "_*").Single()));
            // Waits up to 10,000 ms; the marker appears only after the script has written 200,000
            // bytes to each stream, 400,000 in all, and all of it has been read.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(responder + ".done"), 10000), "the responder did not finish");
        }

        [Fact]
        public void ReceiptConfirmationOfA270StartsTheResponderWithA999()
        {
            // An earlier 270 with this payload id is what routes the 999 acknowledgement to the
            // eligibility responder.
            SaveTransLog("270", null);
            string responder = RTConfig.Instance.EligibilityResponder = Responder(ChattyCommands);

            var response = _service.GenericBatchReceiptConfirmation(new BatchResultsAckSubmitTransactionRequest(new COREEnvelopeBatchResultsAckSubmission
            {
                PayloadType = "X12_999_SubmissionRequest_005010X231A1", ProcessingMode = "Batch", PayloadID = _id, TimeStamp = "2026-12-14T10:00:00",
                SenderID = "TP1", ReceiverID = "IXRENIXRTS", CORERuleVersion = "2.2.0", Payload = Encoding.UTF8.GetBytes("ISA*00*~")
            })).COREEnvelopeBatchResultsAckSubmissionResponse;

            Assert.Equal("X12_Response_ConfirmReceiptReceived", response.PayloadType);
            Assert.True(SpinWait.SpinUntil(() => File.Exists(responder + ".done"), 10000), "the responder did not finish");
        }

        /// <summary>
        /// Both SOAP retrievals send the stored results of a 277.
        /// </summary>
        [Fact]
        public void BatchResultsAreSentWithTheirResponseType()
        {
            string resultFile = Path.Combine(_folder, "result.x12");
            File.WriteAllText(resultFile, Payload);
            // Here the id also serves as the transaction type, and the row points to the stored
            // result file.
            SaveTransLog(_id, resultFile);
            var request = new BatchResultsRetrievalTransactionRequest(new COREEnvelopeBatchResultsRetrievalRequest
            {
                PayloadType = "X12_005010_Request_Batch_Results_277", ProcessingMode = "Batch", PayloadID = _id, TimeStamp = "2026-12-14T10:00:00",
                SenderID = "TP1", ReceiverID = "IXRENIXRTS", CORERuleVersion = "2.2.0"
            });

            // The same request goes through both SOAP entry points, and each response must carry
            // the 277 response type and the file's bytes.
            foreach (var response in new[] { _service.BatchResultsRetrieval(request), _service.GenericBatchRetrieval(request) }.Select(r => r.COREEnvelopeBatchResultsRetrievalResponse))
            {
                Assert.Equal("X12_277_Response_005010X212", response.PayloadType);
                // The 53-character payload comes back byte for byte, its CRLF pairs included.
                Assert.Equal(Encoding.UTF8.GetBytes(Payload), response.Payload);
            }
        }

        /// <summary>
        /// The MIME retrievals of 277 and 278 results, as UploadFile builds them.
        /// </summary>
        [Fact]
        public void MimeBatchResultsAreSentWithTheirResponseType()
        {
            string resultFile = Path.Combine(_folder, "result.x12");
            File.WriteAllText(resultFile, Payload);
            SaveTransLog(_id, resultFile);

            // Each pair maps a request payload type to the response type that its MIME result must
            // carry.
            foreach (var (requestType, responseType) in new[] { ("X12_005010_Request_Batch_Results_277", "X12_277_Response_005010X212"), ("X12_278_Request_Batch_Results_005010X216E1_2", "X12_278_Response_005010X216E1_2") })
            {
                // The last element returned by Call is the multipart content; each part is keyed
                // by its Content-Disposition name with the quotes trimmed.
                var parts = ((MultipartFormDataContent)TransLogTests.Call(_service, "ExecuteBatchResponse", requestType, _id, "TP1", "IXRENIXRTS", "").Last())
                    .ToDictionary(part => part.Headers.ContentDisposition.Name.Trim('"'), part => part.ReadAsStringAsync().Result);
                Assert.Equal(responseType, parts["PayloadType"]);
                Assert.Equal(Payload, parts["Payload"]);
            }
        }

        /// <summary>
        /// A real-time responder that writes much output is waited for until it ends.
        /// </summary>
        [Fact]
        public void RealTimeResponderThatWritesMuchIsWaitedFor()
        {
            // Even with ProcessWaitTimeout lowered to 5, the call must report Success for a
            // responder that writes 400,000 bytes.
            RTConfig.Instance.ProcessWaitTimeout = 5;
            RTConfig.Instance.EligibilityResponder = Responder(ChattyCommands);
            var outputs = TransLogTests.Call(_service, "ExecuteRealTimeResponse", "X12_270_Request_005010X279A1", "/tmp/270.x12", _id, null, null, null);
            // The fifth value returned by Call holds the outcome.
            Assert.Equal("Success", outputs[4]);
        }
    }
}
