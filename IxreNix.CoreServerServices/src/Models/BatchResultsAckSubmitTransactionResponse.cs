using IxreNix.CoreServerServices.Models.Envelope;
using System.ServiceModel;
using System.Xml.Serialization;

namespace IxreNix.CoreServerServices.Models
{
    /// <summary>
    /// SOAP body of a batch results acknowledgement submission reply: one CORE ack submission response envelope.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class BatchResultsAckSubmitTransactionResponse
    {
        // XmlElement repeats the namespace for XmlSerializer formatters that read only the
        // member's XML attributes.
        [MessageBodyMember(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd", Order = 0)]
        [XmlElement(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd")]
        public COREEnvelopeBatchResultsAckSubmissionResponse COREEnvelopeBatchResultsAckSubmissionResponse;

        public BatchResultsAckSubmitTransactionResponse()
        {
        }

        public BatchResultsAckSubmitTransactionResponse(COREEnvelopeBatchResultsAckSubmissionResponse COREEnvelopeBatchResultsAckSubmissionResponse)
        {
            this.COREEnvelopeBatchResultsAckSubmissionResponse = COREEnvelopeBatchResultsAckSubmissionResponse;
        }
    }
}
