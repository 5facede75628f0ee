/*
 * Checks that the real-time request message contract serializes to a SOAP body made of the CORE
 * envelope element and deserializes back. TypedMessageConverter turns the contract into a SOAP 1.2
 * message using XmlSerializer rules. The test reads the body once as XML and once back into the
 * contract.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;
using System.Xml.Linq;
using IxreNix.CoreServerServices.Models;
using IxreNix.CoreServerServices.Models.Envelope;
using Xunit;

namespace IxreNix.Tests.Services
{
    public class MessageContractTests
    {
        private const string CoreNamespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd";

        /// <summary>
        /// The SOAP body of a real-time request is the CORE envelope itself, as ISOAP declares it
        /// (XmlSerializer format), and reads back into the message contract.
        /// </summary>
        [Fact]
        public void SoapBodyIsTheCoreEnvelope()
        {
            // XmlSerializerFormatAttribute makes the converter use XmlSerializer, not
            // DataContractSerializer, so the element names and namespace follow the envelope
            // type's XML attributes.
            var converter = TypedMessageConverter.Create(typeof(RealTimeTransactionRequest), "RealTimeTransaction", CoreNamespace, new XmlSerializerFormatAttribute());
            var request = new RealTimeTransactionRequest(new COREEnvelopeRealTimeRequest { PayloadType = "X12_270_Request_005010X279A1", PayloadID = "P-1", Payload = "ISA*00*~" });

            var message = converter.ToMessage(request, MessageVersion.Soap12WSAddressing10);
            // A Message can be read only once, so the buffer supplies a fresh copy for the XML
            // check and another for FromMessage.
            var buffer = message.CreateBufferedCopy(int.MaxValue);
            XElement body;
            using (XmlDictionaryReader reader = buffer.CreateMessage().GetReaderAtBodyContents())
            {
                body = XElement.Load(reader);
            }

            Assert.Equal(XName.Get("COREEnvelopeRealTimeRequest", CoreNamespace), body.Name);
            // The lookup uses a name with no namespace, so PayloadID must be written unqualified
            // even though its parent is in the CORE namespace.
            Assert.Equal("P-1", body.Element("PayloadID")?.Value);
            var read = (RealTimeTransactionRequest)converter.FromMessage(buffer.CreateMessage());
            Assert.Equal("ISA*00*~", read.COREEnvelopeRealTimeRequest.Payload);
        }
    }
}
