/*
 * Reads, updates and deletes rows of the TradingPartner table, maps a row to and from the nested
 * TradingPartnerUtility model, and inserts rows into SEND_LOG, all through one DBManager built at
 * construction. Values always travel as parameters; only column and parameter names are joined
 * into the SQL text. Every query method catches its exceptions and passes them to ReportError,
 * which logs them and sets AnyErrors and LastError; the method then returns null or false, except
 * for the user check, which returns true. Reading goes GetTradingPartner, then
 * ReadTPUtilityFromQuery, then GetValue for each column. Saving goes
 * GetParamsForSaveTradingPartner, then an UPDATE assembled from the parameter names.
 */
using DynamicArrayNamespace;
using IxreNix.BLL.Models.TradingPartner;
using IxreNix.Common.Utils;
using IxreNix.DAL.ADONET.Utils;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace IxreNix.BLL.Services
{
    public class TradingPartnerService : Interfaces.ITradingPartnerService
    {
        /// <summary>
        /// Used only to build _dbManager; both constructors assign it before anything else runs.
        /// </summary>
        private DatabaseSettings _dbSettings;
        /// <summary>
        /// The single DBManager every query in this instance goes through; CloseConnection acts on
        /// this same object.
        /// </summary>
        private DBManager _dbManager;
        /// <summary>
        /// Static, so it is shared by all instances and can be used by the static GetValue.
        /// </summary>
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Takes its settings from DatabaseSettings.GetCommonDatabaseSettings; use the other
        /// constructor to target specific settings.
        /// </summary>
        public TradingPartnerService()
        {
            _dbSettings = DatabaseSettings.GetCommonDatabaseSettings("");
            _dbManager = new DBManager(_dbSettings);
        }

        /// <summary>
        /// The settings are handed to DBManager as given, with no null check here.
        /// </summary>
        public TradingPartnerService(DatabaseSettings dbSettings)
        {
            _dbSettings = dbSettings;
            _dbManager = new DBManager(_dbSettings);
        }

        /// <summary>
        /// Message of the most recent caught exception; each failure overwrites it, and a success
        /// leaves it unchanged.
        /// </summary>
        public string LastError { get; private set; }

        /// <summary>
        /// Set to true on any failure and never reset by this class, so a caller reusing the
        /// service must clear it before checking a new call.
        /// </summary>
        public bool AnyErrors { get; set; }

        /// <summary>
        /// Logs a failure and reports it through AnyErrors and LastError.
        /// </summary>
        private void ReportError(System.Exception ex)
        {
            _logger.Error(ex);
            AnyErrors = true;
            LastError = ex.Message;
        }

        public void CloseConnection()
        {
            _dbManager.CloseConnection();
        }

        public bool DoesUserExistForOtherTradingPartners(List<string> excludedTradingPartnerIds, string coreUserName)
        {
            // Starting at true makes both the early return and the catch block answer that the
            // user exists.
            bool userExists = true;
            string exclusions = "";
            var parameters = new List<IDbDataParameter>();
            // A null list makes the null-conditional comparison false, so null and empty lists
            // both take the else branch.
            if (excludedTradingPartnerIds?.Count > 0)
            {
                int index = 0;
                foreach (string tradingPartnerId in excludedTradingPartnerIds)
                {
                    // Each clause ends in AND so that the CoreUser condition appended later
                    // completes the expression; the running index keeps parameter names unique
                    // even when the same ID appears twice.
                    exclusions += $" TradingPartnerId <> @ExcludedId{index} AND ";
                    // A null ID is sent as an empty string rather than as a null parameter.
                    parameters.Add(_dbManager.CreateParameter("ExcludedId" + index, tradingPartnerId ?? "", DbType.String));
                    index++;
                }
            } else // if we don't have any excluded trading partner - don't consider an error
            {
                // No query is run; the result is the same as finding a matching user.
                return userExists;
            }

            try
            {
                string query = @"SELECT Count(TradingPartnerID) FROM TradingPartner WHERE " + exclusions + " CoreUser = @CoreUser";
                parameters.Add(_dbManager.CreateParameter("CoreUser", coreUserName ?? "", DbType.String));
                // The scalar is converted through its text form, so a value that doesn't parse as
                // an int throws and ends in the catch block, which returns true.
                userExists = int.Parse(_dbManager.GetScalarValue(query, CommandType.Text, parameters.ToArray()).ToString()) > 0;
                return userExists;
            }
            catch (System.Exception ex)
            {
                ReportError(ex);
                // userExists is still true here, so a failed lookup reports the user as existing.
                return userExists;
            }
        }

        /// <summary>
        /// Returns null both when no row matches and when the query fails; only AnyErrors and
        /// LastError tell the two apart.
        /// </summary>
        public TradingPartnerUtility GetTradingPartner(string tradingPartnerId)
        {
            try
            {
                string query = @"select * from TradingPartner where TradingPartnerID=@TradingPartnerID";
                var dt = _dbManager.GetDataTable(query, CommandType.Text, new[] { _dbManager.CreateParameter("TradingPartnerID", tradingPartnerId ?? "", DbType.String) });
                // No match is not treated as an error, so AnyErrors is left unchanged here.
                if (dt.Rows.Count == 0)
                {
                    return null;
                }
                // If several rows share the ID, only the first one returned is mapped.
                return ReadTPUtilityFromQuery(dt.Rows[0]);
            }
            catch (System.Exception ex)
            {
                ReportError(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every column of every partner as a raw DataTable, or null on failure.
        /// </summary>
        public DataTable ListTradingPartner()
        {
            try
            {
                string query = @"select * from TradingPartner";
                return _dbManager.GetDataTable(query);
            }
            catch (System.Exception ex)
            {
                ReportError(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs the same query and mapping as GetTradingPartner and gives the same results,
        /// including null for both no match and failure.
        /// </summary>
        public TradingPartnerUtility ReadTradingPartnerUtilitySQLObject(string tradingPartner)
        {
            try
            {
                string query = @"select * from TradingPartner where TradingPartnerID=@TradingPartnerID";
                var dt = _dbManager.GetDataTable(query, CommandType.Text, new[] { _dbManager.CreateParameter("TradingPartnerID", tradingPartner ?? "", DbType.String) });
                if (dt.Rows.Count == 0)
                {
                    return null;
                }
                return ReadTPUtilityFromQuery(dt.Rows[0]);
            }
            catch (System.Exception ex)
            {
                ReportError(ex);
                return null;
            }
        }

        public bool SaveRecordTradingPartner(TradingPartnerUtility tradingPartner)
        {
            try
            {
                // Kept inside the try block so that a null section or a null Email, which make the
                // parameter builder throw, is reported and returns false.
                var parameters = GetParamsForSaveTradingPartner(tradingPartner);
                string query = @"UPDATE TradingPartner SET " + string.Join(", ",
                                    parameters.Select(x => x.ParameterName + "=@" + x.ParameterName)
                                    ) + " WHERE TradingPartnerID = @TradingPartnerID";
                _dbManager.Update(query, CommandType.Text, parameters.ToArray());
            }
            catch (System.Exception ex)
            {
                ReportError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true whenever no exception occurs, including when no row has that ID; a null ID
        /// is matched as an empty string.
        /// </summary>
        public bool DeleteTradingPartner(string TradingPartner)
        {
            try
            {
                string query = @"DELETE FROM TradingPartner WHERE TradingPartnerID = @TradingPartnerID";
                _dbManager.Update(query, CommandType.Text, new[] { _dbManager.CreateParameter("TradingPartnerID", TradingPartner ?? "", DbType.String) });
            }
            catch (System.Exception ex)
            {
                ReportError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one SEND_LOG row with ID recordId; the record's fields 1 to 8 fill the columns in
        /// the order SearchSendLogHtml shows them.
        /// </summary>
        public bool WriteInSendLog(string recordId, DynamicArray record)
        {
            // The record's fields 1 to 8 map to columns 0 to 7 in order, so field 1 fills
            // PayloadID and field 8 fills GROUP_CTRL_NO.
            try
            {
                var columns = new[] { "PayloadID", "TRADING_PARTNER", "TRANSACTION_TYPE", "SENT_DATE", "SENT_TIME", "FILENAME", "INTERCHANGEID", "GROUP_CTRL_NO" };
                // ID is added first so that it lines up with the leading ID in the column list
                // built below.
                var parameters = new List<IDbDataParameter> { _dbManager.CreateParameter("ID", recordId, DbType.String) };
                for (int i = 0; i < columns.Length; i++)
                {
                    parameters.Add(_dbManager.CreateParameter(columns[i], (string)record.Field(i + 1), DbType.String));
                }
                // The VALUES list comes from the parameter names in insertion order, giving INSERT
                // INTO SEND_LOG(ID, PayloadID, ..., GROUP_CTRL_NO) VALUES (@ID, @PayloadID, ...,
                // @GROUP_CTRL_NO); adding a column to the array adds both halves at once.
                string query = "INSERT INTO SEND_LOG(ID, " + string.Join(", ", columns) + ") VALUES (@" + string.Join(", @", parameters.Select(x => x.ParameterName)) + ")";
                _dbManager.Insert(query, CommandType.Text, parameters.ToArray());
            }
            catch (System.Exception ex)
            {
                ReportError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each parameter name is used verbatim as a column name by SaveRecordTradingPartner, so
        /// every name must be a TradingPartner column, and any parameter added here joins the
        /// UPDATE. Options, remote FTP, encryption, the Source identifiers and several folder and
        /// core fields are read by the mapper but are not written back here. This method doesn't
        /// catch: a null section or a null Email throws to the caller. Email is stored with each
        /// Unidata.VM occurrence replaced by a colon.
        /// </summary>
        public List<IDbDataParameter> GetParamsForSaveTradingPartner(TradingPartnerUtility mitemTP)
        {
            return new List<IDbDataParameter>()
            {
                _dbManager.CreateParameter("Version", mitemTP.EdiIdentification.Version4010or5010, DbType.String),
                _dbManager.CreateParameter("TradingPartnerID", mitemTP.EdiIdentification.ReceiverID, DbType.String),
                _dbManager.CreateParameter("NAME", mitemTP.Name, DbType.String),
                _dbManager.CreateParameter("ETINNo", mitemTP.EdiIdentification.EDINo, DbType.String),
                _dbManager.CreateParameter("TradingPartnerID_QUAL", mitemTP.EdiIdentification.ReceiverIDQualifier, DbType.String),
                _dbManager.CreateParameter("Contact", mitemTP.Contact.ContactName, DbType.String),
                _dbManager.CreateParameter("Phone", mitemTP.Contact.Phone, DbType.String),
                _dbManager.CreateParameter("Extension", mitemTP.Contact.Extension, DbType.String),
                _dbManager.CreateParameter("Email", mitemTP.Contact.eMail, DbType.String),
                _dbManager.CreateParameter("Fax", mitemTP.Contact.Fax, DbType.String),
                _dbManager.CreateParameter("Address1", mitemTP.Address, DbType.String),
                _dbManager.CreateParameter("Address2", mitemTP.Address1, DbType.String),
                _dbManager.CreateParameter("City", mitemTP.City, DbType.String),
                _dbManager.CreateParameter("State", mitemTP.State, DbType.String),
                _dbManager.CreateParameter("Zip", mitemTP.Zip, DbType.String),
                _dbManager.CreateParameter("Outbox", mitemTP.Folders.OutFolder, DbType.String),
                _dbManager.CreateParameter("ApplicationSenderCode", mitemTP.EdiIdentification.SenderAppCode, DbType.String),
                _dbManager.CreateParameter("ApplicationReceiverCode", mitemTP.EdiIdentification.ReceiverAppCode, DbType.String),
                _dbManager.CreateParameter("SendMethod", mitemTP.SendMethod, DbType.String),
                _dbManager.CreateParameter("Email_Address",  mitemTP.Email.Replace(Unidata.VM, ":"), DbType.String),
                _dbManager.CreateParameter("Processed", mitemTP.Folders.ProcessedFolder, DbType.String),
                _dbManager.CreateParameter("Status", mitemTP.Status, DbType.String),
                _dbManager.CreateParameter("Type", mitemTP.Type, DbType.String),
                _dbManager.CreateParameter("AssignedID", mitemTP.EdiIdentification.AssignedID, DbType.String),
                _dbManager.CreateParameter("CoreUser", mitemTP.Core.Username, DbType.String),
                _dbManager.CreateParameter("CorePassword", mitemTP.Core.Password, DbType.String),
                _dbManager.CreateParameter("SoapVersion", mitemTP.SoapVersion, DbType.String),

                _dbManager.CreateParameter("AuthInfoQual", mitemTP.EdiIdentification.ISA01AuthInfoQualifier, DbType.String),
                _dbManager.CreateParameter("AuthInfo", mitemTP.EdiIdentification.ISA02AuthInfo, DbType.String),
                _dbManager.CreateParameter("SecurityInfoQual", mitemTP.EdiIdentification.ISA03SecurityInfoQualifier, DbType.String),
                _dbManager.CreateParameter("SecurityInfo", mitemTP.EdiIdentification.ISA04SecurityInfo, DbType.String),

                _dbManager.CreateParameter("SoapSSLCertificate", mitemTP.Core.SSLCertificate, DbType.String),
            };
        }

        /// <summary>
        /// Builds a fresh model from one row, which the constructor has already filled with empty
        /// sections. Both TradingPartnerId and EdiIdentification.ReceiverID get the same trimmed
        /// ID, which is why a save keyed on ReceiverID writes back to the same row.
        /// </summary>
        private TradingPartnerUtility ReadTPUtilityFromQuery(DataRow row)
        {
            var tradingPartnerMetadata = new TradingPartnerUtility();

            // Basic information
            tradingPartnerMetadata.TradingPartnerId = row["TradingPartnerID"].ToString().Trim();
            // The ID and Name columns are indexed directly instead of through GetValue, so if
            // either is missing the lookup throws and the calling method reports the error and
            // returns null.
            tradingPartnerMetadata.EdiIdentification.ReceiverID = row["TradingPartnerID"].ToString().Trim();
            // The name is upper-cased, so a load followed by a save stores it in upper case.
            tradingPartnerMetadata.Name = row["Name"].ToString().ToUpper().Trim();
            tradingPartnerMetadata.EdiIdentification.EDINo = GetValue(row, "ETINNo");
            tradingPartnerMetadata.EdiIdentification.ReceiverIDQualifier = GetValue(row, "TradingPartnerID_Qual");

            // Contact information
            tradingPartnerMetadata.Contact.ContactName = GetValue(row, "Contact");
            tradingPartnerMetadata.Contact.Phone = GetValue(row, "Phone");
            tradingPartnerMetadata.Contact.Extension = GetValue(row, "Extension");
            tradingPartnerMetadata.Contact.Fax = GetValue(row, "Fax");
            tradingPartnerMetadata.Contact.eMail = GetValue(row, "Email");
            // The local FTP user and password columns are kept in the Contact section.
            tradingPartnerMetadata.Contact.UserName = GetValue(row, "LocalFtpUser");
            tradingPartnerMetadata.Contact.Password = GetValue(row, "LocalFtpPassword");

            // Address information
            tradingPartnerMetadata.Address = GetValue(row, "Address1");
            tradingPartnerMetadata.Address1 = GetValue(row, "Address2");
            tradingPartnerMetadata.City = GetValue(row, "City");
            tradingPartnerMetadata.State = GetValue(row, "State");
            tradingPartnerMetadata.Zip = GetValue(row, "Zip");

            // Remote / FTP Information
            tradingPartnerMetadata.RemoteFTP.FTP = GetValue(row, "FtpAddress");
            tradingPartnerMetadata.RemoteFTP.Put = GetValue(row, "PutDirectory");
            tradingPartnerMetadata.RemoteFTP.Get = GetValue(row, "GetDirectory");
            tradingPartnerMetadata.RemoteFTP.Archive = GetValue(row, "FtpArchive");
            tradingPartnerMetadata.RemoteFTP.RemoteUser = GetValue(row, "FtpUserName");
            tradingPartnerMetadata.RemoteFTP.RemotePassword = GetValue(row, "FtpPassword");

            // Folders
            tradingPartnerMetadata.Folders.OutFolder = GetValue(row, "Outbox");

            // Identification
            tradingPartnerMetadata.EdiIdentification.SenderAppCode = GetValue(row, "ApplicationSenderCode");
            tradingPartnerMetadata.EdiIdentification.ReceiverAppCode = GetValue(row, "ApplicationReceiverCode");
            tradingPartnerMetadata.SendMethod = GetValue(row, "SendMethod");
            tradingPartnerMetadata.Email = GetValue(row, "Email_Address");
            tradingPartnerMetadata.Folders.ProcessedFolder = GetValue(row, "Processed");

            // Options
            tradingPartnerMetadata.Options.Send997 = GetValue(row, "Send997").Trim() == "1";
            tradingPartnerMetadata.Folders.EncryptFolder = GetValue(row, "EncryptFolder");

            // Encryption Information
            tradingPartnerMetadata.Encryption.Certificate = GetValue(row, "CertificateID");
            tradingPartnerMetadata.Encryption.PGPorEncryption = GetValue(row, "Algorithm");
            // Send997, SendResults, NotifyReceive, NotifySend and Create277U are true only for the
            // text "1". The flags from CopyST02IntoBGN onward need "Y" in either case, so "1"
            // reads as false for those flags and "Y" reads as false for the first five.
            tradingPartnerMetadata.Options.SendResults = GetValue(row, "SendResults").Trim() == "1";
            tradingPartnerMetadata.Options.NotifyReceive = GetValue(row, "NotifyReceive").Trim() == "1";
            tradingPartnerMetadata.Options.NotifySend = GetValue(row, "NotifySend").Trim() == "1";
            tradingPartnerMetadata.Options.Create277U = GetValue(row, "Create277U").Trim() == "1";
            tradingPartnerMetadata.Options.CopyST02IntoBGN = GetValue(row, "CopyST02intoBGN").Trim().ToUpper() == "Y";
            tradingPartnerMetadata.Options.ReceiveDateInBHT04 = GetValue(row, "ReceiveDateInBHT").Trim().ToUpper() == "Y";
            tradingPartnerMetadata.Options.ZipPayload = GetValue(row, "ZipPayload").Trim().ToUpper() == "Y";
            tradingPartnerMetadata.Status = GetValue(row, "Status");
            tradingPartnerMetadata.Type = GetValue(row, "Type");
            tradingPartnerMetadata.EdiIdentification.Version4010or5010 = GetValue(row, "Version");
            // The port is kept as text, and no numeric check is made here.
            tradingPartnerMetadata.RemoteFTP.Port = GetValue(row, "FTPPort");
            tradingPartnerMetadata.EdiIdentification.AssignedID = GetValue(row, "AssignedID");
            tradingPartnerMetadata.Folders.FilenamingScheme = GetValue(row, "FilenamingScheme");
            tradingPartnerMetadata.Options.RejectBadFiles = GetValue(row, "RejectBadFiles").Trim().ToUpper() == "Y";
            tradingPartnerMetadata.Options.SeparateClaims = GetValue(row, "SeparateClaims").Trim().ToUpper() == "Y";
            tradingPartnerMetadata.Options.AddCRLFAfterST = GetValue(row, "AddCRLFAfterST").Trim().ToUpper() == "Y";

            // Core connections
            tradingPartnerMetadata.Core.Username = GetValue(row, "CoreUser");
            tradingPartnerMetadata.Core.Password = GetValue(row, "CorePassword");
            tradingPartnerMetadata.Core.RTMimeAddr = GetValue(row, "MimeRealtimeAddr");
            tradingPartnerMetadata.Core.RTSoapAddr = GetValue(row, "SoapRealtimeAddr");
            tradingPartnerMetadata.Core.BatchMimeSub = GetValue(row, "MimeBatchSubAddr");
            tradingPartnerMetadata.Core.BatchMimeRe = GetValue(row, "MimeBatchRecAddr");
            tradingPartnerMetadata.Core.BatchSoapSub = GetValue(row, "SoapBatchSubAddr");
            tradingPartnerMetadata.Core.BatchSoapRe = GetValue(row, "SoapBatchRecAddr");
            tradingPartnerMetadata.SoapVersion = GetValue(row, "SoapVersion");

            //EDI Identification Information
            tradingPartnerMetadata.EdiIdentification.SourceEntityID = GetValue(row, "SourceEntityID");
            tradingPartnerMetadata.EdiIdentification.SourceIDQualifier = GetValue(row, "SourceIDQualifier");
            tradingPartnerMetadata.EdiIdentification.SourceID = GetValue(row, "SourceID");
            tradingPartnerMetadata.EdiIdentification.SourceName = GetValue(row, "SourceName");
            tradingPartnerMetadata.Folders.CustomFileNames = GetValue(row, "CustomFileNames");
            tradingPartnerMetadata.EdiIdentification.ISA01AuthInfoQualifier = GetValue(row, "AuthInfoQual");
            tradingPartnerMetadata.EdiIdentification.ISA02AuthInfo = GetValue(row, "AuthInfo");
            tradingPartnerMetadata.EdiIdentification.ISA03SecurityInfoQualifier = GetValue(row, "SecurityInfoQual");
            tradingPartnerMetadata.EdiIdentification.ISA04SecurityInfo = GetValue(row, "SecurityInfo");

            // Core ssl Certificate
            tradingPartnerMetadata.Core.SSLCertificate = GetValue(row, "SoapSSLCertificate");

            // FTP 
            tradingPartnerMetadata.RemoteFTP.InboxFolder = GetValue(row, "FtpInboxFolders");
            tradingPartnerMetadata.RemoteFTP.OutboxFolder = GetValue(row, "FtpOutboxFolders");

            // Claims Per Tr Set and Files
            bool limitClaimsPerInterchange = GetValue(row, "LimitClaimsPerInterchange").Trim().ToUpper() == "Y";
            // The flag and the count are stored only when the count parses as an integer. For
            // example, "Y" with "50" gives true and 50, "N" with "50" gives false and 50, and "Y"
            // with "abc", an empty value or a missing column leaves the defaults of false and 0.
            if (int.TryParse(GetValue(row, "ClaimsPerInterchange").Trim(), out int claimsPerInterchange))
            {
                tradingPartnerMetadata.ClaimsLimitationOption.LimitClaimsPerInterchange = limitClaimsPerInterchange;
                tradingPartnerMetadata.ClaimsLimitationOption.ClaimsPerInterchange = claimsPerInterchange;
            }
            else
            {
                limitClaimsPerInterchange = false;
            }

            bool limitClaimsPerTransactionSet = GetValue(row, "LimitClaimsPerTransactionSet").Trim().ToUpper() == "Y";
            // The same rule applies to the per-transaction-set limit: the flag takes effect only
            // when ClaimsPerTransactionSet parses as an integer.
            if (int.TryParse(GetValue(row, "ClaimsPerTransactionSet").Trim(), out int claimsPerTransactionSet))
            {
                tradingPartnerMetadata.ClaimsLimitationOption.LimitClaimsPerTransactionSet = limitClaimsPerTransactionSet;
                tradingPartnerMetadata.ClaimsLimitationOption.ClaimsPerTransactionSet = claimsPerTransactionSet;
            } else
            {
                limitClaimsPerTransactionSet = false;
            }

            return tradingPartnerMetadata;
        }

        /// <summary>
        /// Returns an empty string rather than throwing when the column is missing, and a database
        /// null also reads as an empty string. This lets the mapper compare and trim results
        /// without null checks.
        /// </summary>
        private static string GetValue(DataRow row, string fieldName)
        {
            if (!row.Table.Columns.Contains(fieldName))
            {
                // Logged at Info on every read for every missing column, so a table lacking
                // optional columns logs one line per field per load.
                _logger.Info(string.Format("Table '{0}' doesn't contain field '{1}'!", row.Table.TableName, fieldName));
                return "";
            }

            return row[fieldName].ToString().Trim();
        }
    }
}
