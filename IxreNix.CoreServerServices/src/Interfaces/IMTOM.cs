/*
 * Declares the batch contract: seven operations, each dispatched by its SOAP action string. Four
 * request/response model pairs are shared, and the Generic operations reuse the submit, retrieval
 * and acknowledgement types, so changing one model changes two operations.
 */
using IxreNix.CoreServerServices.Models;
using System.ServiceModel;

namespace IxreNix.CoreServerServices.Interfaces
{
    [ServiceContract(Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd")]
    public interface IMTOM
    {
        /// <summary>
        /// XmlSerializerFormat makes the models' XmlElement attributes, not data-contract rules,
        /// decide the wire shape, and allows declared faults.
        /// </summary>
        [OperationContract(Action = "BatchSubmitTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        BatchSubmitTransactionResponse BatchSubmitTransaction(BatchSubmitTransactionRequest request);

        [OperationContract(Action = "BatchResultsRetrievalTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        BatchResultsRetrievalTransactionResponse BatchResultsRetrieval(BatchResultsRetrievalTransactionRequest message);

        /// <summary>
        /// The action name and the method name differ; clients must send the Action string, which
        /// is what dispatch matches.
        /// </summary>
        [OperationContract(Action = "BatchSubmitAckRetrievalTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        BatchSubmitAckRetrievalTransactionResponse BatchResultsAckRetrieval(BatchSubmitAckRetrievalTransactionRequest message);

        [OperationContract(Action = "BatchResultsAckSubmitTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        BatchResultsAckSubmitTransactionResponse BatchResultsAckSubmit(BatchResultsAckSubmitTransactionRequest message);

        /// <summary>
        /// This uses the same message types as BatchResultsRetrieval, so only the Action header
        /// tells the two apart.
        /// </summary>
        [OperationContract(Action = "GenericBatchRetrievalTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        BatchResultsRetrievalTransactionResponse GenericBatchRetrieval(BatchResultsRetrievalTransactionRequest message);

        [OperationContract(Action = "GenericBatchReceiptConfirmationTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        BatchResultsAckSubmitTransactionResponse GenericBatchReceiptConfirmation(BatchResultsAckSubmitTransactionRequest message);

        [OperationContract(Action = "GenericBatchSubmissionTransaction")]
        [XmlSerializerFormat(SupportFaults = true)]
        BatchSubmitTransactionResponse GenericBatchSubmission(BatchSubmitTransactionRequest message);
    }
}
