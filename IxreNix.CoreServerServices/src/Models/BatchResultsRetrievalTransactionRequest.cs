using IxreNix.CoreServerServices.Models.Envelope;
using System.ServiceModel;
using System.Xml.Serialization;

namespace IxreNix.CoreServerServices.Models
{
    /// <summary>
    /// SOAP body of a batch results retrieval: one CORE retrieval request envelope.
    /// </summary>
    [MessageContract(IsWrapped = false)]
    public class BatchResultsRetrievalTransactionRequest
    {
        // XmlElement repeats the namespace for XmlSerializer formatters that read only the
        // member's XML attributes.
        [MessageBodyMember(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd", Order = 0)]
        [XmlElement(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd")]
        public COREEnvelopeBatchResultsRetrievalRequest COREEnvelopeBatchResultsRetrievalRequest;

        public BatchResultsRetrievalTransactionRequest()
        {
        }

        public BatchResultsRetrievalTransactionRequest(COREEnvelopeBatchResultsRetrievalRequest COREEnvelopeBatchResultsRetrievalRequest)
        {
            this.COREEnvelopeBatchResultsRetrievalRequest = COREEnvelopeBatchResultsRetrievalRequest;
        }
    }
}
