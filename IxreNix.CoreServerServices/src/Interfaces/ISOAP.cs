/*
 * Declares a one-operation contract for single real-time requests, dispatched by the
 * RealTimeTransaction action and serialized with XmlSerializer into typed request and response
 * models.
 */
using IxreNix.CoreServerServices.Models;
using System.ServiceModel;

namespace IxreNix.CoreServerServices.Interfaces
{
    [ServiceContract(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd")]
    public interface ISOAP
    {
        [OperationContract(Action = "RealTimeTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        RealTimeTransactionResponse RealTimeTransaction(RealTimeTransactionRequest request);
    }
}
