/*
 * Registers the EDI exchange settings (PGP, exchange folders, mail notification and 837 options)
 * on top of the license, settings and common items, and exposes one shared instance created when
 * the type is first used. Because the base constructors register their items first, every name
 * here must differ from theirs, or AddItem throws and type initialization fails.
 */
namespace IxreNix.Common.Regitries {
	public class RegistryEdiExchange : RegistryUtil {
		#region private constructors
		RegistryEdiExchange() {
			#region Pgp keys
			AddItem("PubKey", "PGP");
			AddItem("PassPhrase", "PGP");
			AddItem("KeepCopy", "PGP");
			AddItem("UseGnuPG", "PGP");
			AddItem("GnuPGExe", "PGP");
			AddItem("PubRing", "PGP");
			AddItem("PriRing", "PGP");
			AddItem("PrivatKeyFile", "PGP");
			AddItem("SFTP_PassPhrase", "PGP");
			#endregion

			#region Exchange keys
			AddItem("EdiExchangeChecked", "ExchangeSetup");
			AddItem("RootDir", "ExchangeSetup");
			AddItem("Inbox", "ExchangeSetup");
			AddItem("Outbox", "ExchangeSetup");
			AddItem("Processed", "ExchangeSetup");
			AddItem("Crypt", "ExchangeSetup");
			AddItem("Suspense", "ExchangeSetup");
			AddItem("CheckOutgoing", "ExchangeSetup");
			AddItem("HaultOutgoing", "ExchangeSetup");
			AddItem("Reject", "ExchangeSetup");
			AddItem("RejectCount", "ExchangeSetup");
			AddItem("IgnoredCodesList", "ExchangeSetup");
			AddItem("IgnoredCodesEnabled", "ExchangeSetup");
			AddItem("ExchangeUpdate", "ExchangeSetup");
			AddItem("Autoprocess", "ExchangeSetup");
			AddItem("CheckFTP", "ExchangeSetup");
			AddItem("CheckCrypt", "ExchangeSetup");
			AddItem("SearchForAnotherProgram", "ExchangeSetup");
			#endregion

			#region Mail keys
			// "Email" dictionary for notification
			AddItem("MailSMTP", "Email");
			AddItem("MailUsername", "Email");
			AddItem("MailPassword", "Email");
			AddItem("MailSender", "Email");
			AddItem("MailPort", "Email");
			AddItem("SendMessage", "Email");
			AddItem("SMTPLogon", "Email");
			AddItem("UseSSL", "Email");
			AddItem("EmailRecipients", "Email");
			#endregion		

			#region 837 export keys
			AddItem("AllowPatientIDAndQualifier", "Options 837");
			#endregion		
		}		
		
		#endregion
		
		#region Static methods
		/// <summary>
		/// Returns the instance built at type initialization; it is not stored in _childInstance,
		/// so RegistryUtil.GetRegistryWrapper does not return it.
		/// </summary>
		public static RegistryEdiExchange GetRegistryWrapper() => m_instance;

		private static readonly RegistryEdiExchange m_instance = new RegistryEdiExchange();
		#endregion
	}
}
