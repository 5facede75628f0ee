using IxreNix.CoreServerServices.Models.Envelope;
using System.ServiceModel;
using System.Xml.Serialization;

namespace IxreNix.CoreServerServices.Models
{
    /// <summary>
    /// SOAP body of a batch submission reply: one CORE batch submission response envelope.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class BatchSubmitTransactionResponse
    {
        // XmlElement repeats the namespace for XmlSerializer formatters that read only the
        // member's XML attributes.
        [MessageBodyMember(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd", Order = 0)]
        [XmlElement(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd")]
        public COREEnvelopeBatchSubmissionResponse COREEnvelopeBatchSubmissionResponse;

        public BatchSubmitTransactionResponse()
        {
        }

        public BatchSubmitTransactionResponse(COREEnvelopeBatchSubmissionResponse COREEnvelopeBatchSubmissionResponse)
        {
            this.COREEnvelopeBatchSubmissionResponse = COREEnvelopeBatchSubmissionResponse;
        }
    }
}
