/*
 * Identifies the calling trading partner from the current service security context and reports two
 * host counter readings. A certificate caller is matched by its thumbprint and any other caller by
 * its identity name against the TradingPartner table, and the first matching row fills
 * _TradingPartnerID and _TradingPartnerName for the rest of the partial class. The methods read
 * OperationContext.Current, so they must run inside a service operation.
 */
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.DAL.ADONET.Utils;
using NLog;
using System;
using System.Data;
using System.IdentityModel.Claims;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;

namespace IxreNix.CoreServerServices.Services
{
    public partial class RealTime : ISOAP, IMTOM, IMIME
    {
        private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        #region Private Method
        /// <summary>
        /// Reports whether the caller authenticated with a client certificate; any error while
        /// reading the context is logged and rethrown unchanged.
        /// </summary>
        private bool IsCertificateAuth()
        {
            try
            {
                if (OperationContext.Current.ServiceSecurityContext.PrimaryIdentity.AuthenticationType == "X509")
                {

                    return true;
                }
                return false;
            }
            catch (Exception error)
            {
                _logger.Error(error);
                throw;
            }
        }
        #endregion Private Method


        /// <summary>
        /// Returns early, leaving the partner fields as they were, when there is no certificate
        /// thumbprint or the user name is blank.
        /// </summary>
        public void SetTradingPartnerIdAndName()
        {
            IIdentity clientIdentity = OperationContext.Current.ServiceSecurityContext.PrimaryIdentity;
            string CommandText;
            if (clientIdentity.AuthenticationType == "X509")
            {
                var certificateClaimSet = OperationContext.Current.ServiceSecurityContext?.AuthorizationContext?.ClaimSets?.FirstOrDefault(cs => cs is X509CertificateClaimSet) as X509CertificateClaimSet;
                if (certificateClaimSet == null || String.IsNullOrWhiteSpace(certificateClaimSet.X509Certificate?.Thumbprint))
                {
                    return;
                }
                string SoapSSLCertificateValue = certificateClaimSet.X509Certificate?.Thumbprint;
                // Single quotes are doubled before the value is placed in the literal, so a value
                // O'Neil becomes O''Neil.
                CommandText = $"SELECT TradingPartnerID, NAME  from TradingPartner WHERE SoapSSLCertificate = '{SoapSSLCertificateValue.Replace("'", "''")}'";
            }
            else //assume Basic if not X509
            {
                string WSSE_CoreUserNameValue = clientIdentity.Name;
                if (String.IsNullOrWhiteSpace(WSSE_CoreUserNameValue))
                {
                    return;
                }
                CommandText = $"SELECT TradingPartnerID, NAME  from TradingPartner WHERE CoreUser = '{WSSE_CoreUserNameValue.Replace("'", "''")}'";
            }

            try
            {
                IDbConnection connection;
                // The reader hands back its connection through the out parameter, and the second
                // using closes that connection after the reader is disposed.
                using (var reader = new DBManager(_dbSettings).GetDataReader(CommandText, CommandType.Text, null, out connection))
                using (connection)
                {
                    // Only the first row is used; when there is no row, a FaultException is
                    // raised, logged by the catch and rethrown to the caller.
                    if (reader.Read())
                    {
                        this._TradingPartnerID = reader["TradingPartnerID"].ToString();
                        this._TradingPartnerName = reader["NAME"].ToString();
                    }
                    else
                        throw new FaultException("Username not found.");
                }
            }
            catch (Exception error)
            {
                _logger.Error(error);
                throw;
            }
        }
        public string getCurrentCpuUsage()
        {
            // The counter's next reading is turned into text with a percent sign appended.
            return cpuCounter.NextValue().ToString() + "%";
        }

        public string getAvailableRAM()
        {
            return ramCounter.NextValue().ToString() + "MB";
        }
    }
}
