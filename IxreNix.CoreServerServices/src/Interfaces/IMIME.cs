/*
 * Declares a contract with one operation that accepts the raw request body as a stream and returns
 * a stream, reached by the UploadFile action or an HTTP POST to the endpoint root.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace IxreNix.CoreServerServices.Interfaces
{
    /// <summary>
    /// Service contract for handling MIME requests
    /// </summary>
    [ServiceContract(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd")]
    public interface IMIME
    {
        [OperationContract(Action = "UploadFile")]
        [XmlSerializerFormat(SupportFaults = true)]
        [WebInvoke(Method = "POST", UriTemplate = "")]
        Stream UploadFile(Stream request);
    }
}
