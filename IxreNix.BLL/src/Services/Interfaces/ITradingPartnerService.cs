/*
 * Defines the contract for trading-partner data access: reading, listing, saving and deleting
 * partners, writing send-log records and checking user names across partners. Error details sit in
 * LastError and AnyErrors next to the boolean results, and callers end the connection through
 * CloseConnection.
 */
using System.Collections.Generic;
using System.Data;
using DynamicArrayNamespace;
using IxreNix.BLL.Models.TradingPartner;

namespace IxreNix.BLL.Services.Interfaces
{
    public interface ITradingPartnerService
    {
        string LastError { get; }
        bool AnyErrors { get; set; }
        void CloseConnection();
        TradingPartnerUtility ReadTradingPartnerUtilitySQLObject(string tradingPartner);
        bool WriteInSendLog(string recordId, DynamicArray record);
        bool SaveRecordTradingPartner(TradingPartnerUtility tradingPartner);
        bool DeleteTradingPartner(string TradingPartner);
        /// <summary>
        /// The check covers only partners whose ids are not in the excluded list.
        /// </summary>
        bool DoesUserExistForOtherTradingPartners(List<string> excludedTradingPartnerIds, string coreUserName);
        DataTable ListTradingPartner();
        TradingPartnerUtility GetTradingPartner(string tradingPartnerId);
    }
}
