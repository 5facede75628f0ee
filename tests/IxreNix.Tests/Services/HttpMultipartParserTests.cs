/*
 * Checks that HttpMultipartParser splits a multipart/form-data body into named text fields and the
 * raw bytes of one file part. Each test builds a body with MultipartFormDataContent and a fixed
 * boundary, then passes it to the parser as a MemoryStream along with "payload", the name of the
 * file part. The assertions cover three things: Parameters is looked up by lower-case name and
 * returns null for absent names, FileContents holds the file bytes unchanged, and Success reports
 * whether the body was complete.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using IxreNix.CoreServerServices;
using Xunit;

namespace IxreNix.Tests.Services
{
    public class HttpMultipartParserTests
    {
        /// <summary>
        /// A CORE MIME request body: the envelope fields as form-data parts (names quoted, as the
        /// service itself writes them, or bare) and the payload as a file part.
        /// </summary>
        private static byte[] CoreMimeBody(byte[] payload)
        {
            // The boundary is fixed, so the body's bytes, and its length in the truncation test,
            // are the same on every run.
            var content = new MultipartFormDataContent("XbCY-boundary-1");
            content.Add(new StringContent("X12_270_Request_005010X279A1"), "\"PayloadType\"");
            content.Add(new StringContent("RealTime"), "ProcessingMode");
            content.Add(new StringContent("f81d4fae-7dec-11d0-a765-00a0c91e6bf6"), "PayloadID");
            content.Add(new StringContent("2024-01-05T14:30:00Z"), "TimeStamp");
            content.Add(new StringContent("user1"), "UserName");
            // StringContent encodes as UTF-8 by default, so "ä" becomes two bytes that the parser
            // has to decode back.
            content.Add(new StringContent("pässword"), "Password");
            content.Add(new StringContent("TP1"), "SenderID");
            content.Add(new StringContent("IXRENIXRTS"), "ReceiverID");
            content.Add(new StringContent("2.2.0"), "CORERuleVersion");
            // Only this part has a file name, so it becomes FileContents rather than an entry in
            // Parameters.
            content.Add(new ByteArrayContent(payload), "Payload", "payload.x12");
            return content.ReadAsByteArrayAsync().Result;
        }

        [Fact]
        public void ReadsFieldsByNameAndFilePartBytes()
        {
            // The payload has every byte value 0–255, including CR, LF and bytes that are not
            // valid UTF-8, and it ends in CRLF. That means the parser cannot decode the file part
            // as text or trim its line ending.
            var payload = Enumerable.Range(0, 256).Select(i => (byte)i).Concat(Encoding.ASCII.GetBytes("ISA*00*~\r\n")).ToArray();

            var parser = new HttpMultipartParser(new MemoryStream(CoreMimeBody(payload)), "payload");

            Assert.True(parser.Success);
            // The field was sent as "\"PayloadType\"", quoted and in mixed case, yet it reads back
            // under the bare lower-case key.
            Assert.Equal("X12_270_Request_005010X279A1", parser.Parameters["payloadtype"]);
            Assert.Equal("f81d4fae-7dec-11d0-a765-00a0c91e6bf6", parser.Parameters["payloadid"]);
            Assert.Equal("pässword", parser.Parameters["password"]);
            Assert.Equal("2.2.0", parser.Parameters["coreruleversion"]);
            // The file part is kept out of Parameters, and a missing key reads as null rather than
            // throwing.
            Assert.Null(parser.Parameters["payload"]);
            Assert.Equal(payload, parser.FileContents);
        }

        [Fact]
        public void FieldTheBodyLacksReadsAsNull()
        {
            var content = new MultipartFormDataContent("XbCY-boundary-2");
            content.Add(new StringContent("user1"), "UserName");

            var parser = new HttpMultipartParser(new MemoryStream(content.ReadAsByteArrayAsync().Result), "payload");

            Assert.Equal("user1", parser.Parameters["username"]);
            Assert.Null(parser.Parameters["password"]);
        }

        [Fact]
        public void BodyWithoutClosingBoundaryFails()
        {
            var body = CoreMimeBody(Encoding.ASCII.GetBytes("ISA*00*~"));

            // The stream stops 30 bytes short, which drops the closing "--XbCY-boundary-1--"
            // delimiter.
            var parser = new HttpMultipartParser(new MemoryStream(body, 0, body.Length - 30), "payload");

            Assert.False(parser.Success);
        }
    }
}
