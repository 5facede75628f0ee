using IxreNix.CoreServerServices.Models.Envelope;
using System.ServiceModel;
using System.Xml.Serialization;

namespace IxreNix.CoreServerServices.Models
{
    /// <summary>
    /// SOAP body of a batch acknowledgement retrieval reply: one CORE ack retrieval response envelope.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class BatchSubmitAckRetrievalTransactionResponse
    {
        // XmlElement repeats the namespace for XmlSerializer formatters that read only the
        // member's XML attributes.
        [MessageBodyMember(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd", Order = 0)]
        [XmlElement(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd")]
        public COREEnvelopeBatchSubmissionAckRetrievalResponse COREEnvelopeBatchSubmissionAckRetrievalResponse;

        public BatchSubmitAckRetrievalTransactionResponse()
        {
        }

        public BatchSubmitAckRetrievalTransactionResponse(COREEnvelopeBatchSubmissionAckRetrievalResponse COREEnvelopeBatchSubmissionAckRetrievalResponse)
        {
            this.COREEnvelopeBatchSubmissionAckRetrievalResponse = COREEnvelopeBatchSubmissionAckRetrievalResponse;
        }
    }
}
