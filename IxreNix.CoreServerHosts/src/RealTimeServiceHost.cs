/*
 * Runs the RealTime WCF service on up to three ServiceHost instances kept in static fields: an
 * HTTPS host that checks username/password tokens, an HTTPS host that requires client
 * certificates, and a plain HTTP test host. Start validates the license and checks that RTConfig
 * holds the required address, ports and endpoint names. It then creates the hosts, optionally
 * checks for updates, and adds bindings, endpoints and behaviors to each host before opening it.
 * Evaluation licenses get only the HTTP host. Stop closes whatever Start left in the fields, and a
 * host whose close fails is aborted. Faults and unknown messages on any host are only logged.
 */
using IxreNix.Common.License;
using IxreNix.Common.Models;
using IxreNix.Common.Regitries;
using IxreNix.Common.Utils;
using IxreNix.CoreServerServices.Interfaces;
using IxreNix.CoreServerServices.Services;
using IxreNix.CoreServerServices.Validators;
using System;
using System.IdentityModel.Selectors;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Windows.Forms;
using System.Xml;
using IxreNix.BLL.Logger;
using IxreNix.CoreServerAdmin.Models;
using ProgramFeatures = HIPAABase.License.ProgramFeatures;

namespace ZalmeTor.CoreServerHosts
{
	/// <summary>
	/// Has no instances: all state is static, so Start and Stop act on one shared set of hosts per
	/// process.
	/// </summary>
	public class RealTimeServiceHost
	{
		private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Set by Start and read later in Start to choose between the secure hosts and the
		/// evaluation-mode HTTP host.
		/// </summary>
		public static ProgramLicense License;
		#region Fields

		/// <summary>
		/// host is unsecured http only for testing purposes
		/// </summary>
		public static ServiceHost host = null;

		/// <summary>
		/// HTTPS host for the username/password SOAP and MIME endpoints. It is created only for a
		/// non-evaluation license with Port configured, and is null otherwise.
		/// </summary>
		public static ServiceHost secHost = null;

		/// <summary>
		/// HTTPS host that authenticates callers by client certificate. It is created only for a
		/// non-evaluation license with MTLSPort configured.
		/// </summary>
		public static ServiceHost mTLSHost = null;

		#endregion Fields
		#region "General"

		/// <summary>
		/// Order matters: hosts are constructed first, and each one gets its endpoints and
		/// behaviors before Open, because a ServiceHost's description cannot change once it is
		/// open. Host setup errors are logged per stage rather than thrown.
		/// </summary>
		internal static void Start()
		{
			_logger.Info(string.Format("{0:t} Starting Server...", DateTime.Now.TimeOfDay));

			#region License Generation
			try
			{
				// Log built from RTConfig's database settings and passed to the license, so
				// license results are written there.
				IxreNix.BLL.Logger.NLogRTS nlog = NLogRTS.GetLog(new IxreNix.DAL.ADONET.Utils.DatabaseSettings(RTConfig.Instance.DatabaseType, RTConfig.Instance.ServerIP, RTConfig.Instance.DSN, RTConfig.Instance.User, RTConfig.Instance.Password, RTConfig.Instance.Direct, RTConfig.Instance.PortOracle, false));
				ProgramFeatures features = new ProgramFeatures();
				License = new
				ProgramLicense(
					LicensingPlatform.HIPAARealTimeServer, "HIPAA RealTime Server", "", 1, 0, "",
					"{00000000-0000-0000-0000-000000000000}", "YOUR_PRODUCT_KEY", "YOUR_LICENSE_KEY",
					features, nlog, new ConfigSettingsProvider());
				// Blocks until the main license check finishes, so IsEvaluation and
				// MainKeyIsRevoked are settled before hosts are chosen.
				if (!License.MainLicenseValidationTask.IsCompleted)
				{
					License.MainLicenseValidationTask.Wait();
				}

				// A revoked key is only logged; startup continues.
				if (License.MainKeyIsRevoked)
				{
					_logger.Info("Your license has been revoked. Please call 1-800-555-0100 to resolve");
				}
			}
			catch (Exception ex)
			{
				// The failure is logged, and startup continues with whatever License holds.
				_logger.Error(ex, "Error with License generation.");
			}

			#endregion License Generation

			// Startup stops here unless Inbox, BaseAddress and all four endpoint names are set and
			// at least one of Port or MTLSPort is set. For example, an empty Port with MTLSPort
			// set still passes, and only the mTLS host is built.
			if (String.IsNullOrEmpty(RTConfig.Instance.Inbox) || String.IsNullOrEmpty(RTConfig.Instance.BaseAddress) ||
			    (String.IsNullOrEmpty(RTConfig.Instance.Port) && String.IsNullOrEmpty(RTConfig.Instance.MTLSPort)) ||
			    (String.IsNullOrEmpty(RTConfig.Instance.RtMimeExt) || String.IsNullOrEmpty(RTConfig.Instance.BatchMimeExt) ||
			     String.IsNullOrEmpty(RTConfig.Instance.RtSoapExt) || String.IsNullOrEmpty(RTConfig.Instance.BatchSoapExt)))
			{
				// Server has not yet been set up
				_logger.Error("IxreNix RealTime Server is not set up yet. Please check RTConfigs");
				return;
			}

			#region Hosts

			try
			{
				if (!License.IsEvaluation)
				{
					if (!String.IsNullOrWhiteSpace(RTConfig.Instance.Port))
					{

						secHost = new ServiceHost(typeof(RealTime), new Uri("https://" + RTConfig.Instance.BaseAddress.TrimEnd(new char[] { '/' }) + ":" + RTConfig.Instance.Port + "/"));
						// The handlers are attached before Open, so faults and unmatched messages
						// are logged from the first request on.
						secHost.Faulted += OnServiceFaulted;
						secHost.UnknownMessageReceived += OnServiceUnknownMessageReceived;
					}

					if (!String.IsNullOrWhiteSpace(RTConfig.Instance.MTLSPort))
					{
						mTLSHost = new ServiceHost(typeof(RealTime), new Uri("https://" + RTConfig.Instance.BaseAddress.TrimEnd(new char[] { '/' }) + ":" + RTConfig.Instance.MTLSPort + "/"));
						mTLSHost.Faulted += OnServiceFaulted;
						mTLSHost.UnknownMessageReceived += OnServiceUnknownMessageReceived;
					}
				}
				// The HTTP test host is created for any license type when unsecured access is
				// allowed and TestPort is set.
				if (RTConfig.Instance.AllowUnsecured && !string.IsNullOrWhiteSpace(RTConfig.Instance.TestPort))
				{
					host = new ServiceHost(typeof(RealTime), new Uri("http://" + RTConfig.Instance.BaseAddress.TrimEnd(new char[] { '/' }) + ":" + RTConfig.Instance.TestPort + "/"));
					host.Faulted += OnServiceFaulted;
					host.UnknownMessageReceived += OnServiceUnknownMessageReceived;
				}

			}
			catch (Exception ex)
			{
				_logger.Error(ex, "License Check Failed.");
			}

			#endregion Hosts

			#region Updater check
			// Runs after the hosts are constructed and before any of them is configured or opened.
			if (!RTConfig.Instance.NeverCheckForUpdate)
			{
				CheckForUpdates();
			}
			#endregion Updater check

			try
			{
				if (!License.IsEvaluation)
				{
					#region Secured Host

					#region "SOAP"
					// Secure host: SOAP over HTTPS, with WS-Security username tokens checked by
					// UserPasswordCustomValidator.
					if (!string.IsNullOrWhiteSpace(RTConfig.Instance.Port))
					{
						//Wrap the SOAP Message into the outgoing HTTP message.
						CustomBinding wsSoapSecureBinding = new CustomBinding();
						CustomBinding mtomSoapSecureBinding = new CustomBinding();

						//Security
						TransportSecurityBindingElement securityUsernamePasswordNoTimestamp = SecurityBindingElement.CreateUserNameOverTransportBindingElement(); //transportSecurity
						// No timestamp is required in the security header, so clients need not
						// send one.
						securityUsernamePasswordNoTimestamp.IncludeTimestamp = false;
						securityUsernamePasswordNoTimestamp.MessageSecurityVersion = MessageSecurityVersion.WSSecurity10WSTrustFebruary2005WSSecureConversationFebruary2005WSSecurityPolicy11BasicSecurityProfile10;
						// Elements are added in the order security, encoding, transport, because
						// WCF requires the transport element to be last in a custom binding.
						wsSoapSecureBinding.Elements.Add(securityUsernamePasswordNoTimestamp);

						//Soap12
						TextMessageEncodingBindingElement soap12 = new TextMessageEncodingBindingElement
						{
							MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None)
						};
						wsSoapSecureBinding.Elements.Add(soap12);

						//Transport HTTPS
						HttpsTransportBindingElement httpsTransport = new HttpsTransportBindingElement { MaxBufferSize = Int32.MaxValue, MaxReceivedMessageSize = Int32.MaxValue };
						wsSoapSecureBinding.Elements.Add(httpsTransport);

						//MTOM Secured SOAP
						mtomSoapSecureBinding.Elements.Add(securityUsernamePasswordNoTimestamp);
						MtomMessageEncodingBindingElement mtom = new MtomMessageEncodingBindingElement
						{
							MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None),
							MaxBufferSize = Int32.MaxValue
						};
						mtomSoapSecureBinding.Elements.Add(mtom);
						mtomSoapSecureBinding.Elements.Add(httpsTransport);

						//Add authentication
						ServiceCredentials serviceCredentials = new ServiceCredentials();
						serviceCredentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
						serviceCredentials.UserNameAuthentication.CustomUserNamePasswordValidator = new UserPasswordCustomValidator();
						// This credentials behavior makes the custom validator check every
						// username token sent to this host.
						secHost.Description.Behaviors.Add(serviceCredentials);

						// Find returns the host's existing debug behavior; switching off both help
						// pages stops the host from serving a help page at its base address.
						var sdb = secHost.Description.Behaviors.Find<ServiceDebugBehavior>();
						sdb.HttpsHelpPageEnabled = false;
						sdb.HttpHelpPageEnabled = false;
						// An existing metadata behavior is reused, or a new one is created.
						// HttpsGetEnabled serves the WSDL over HTTPS GET, and the mex endpoint
						// serves metadata exchange at the base URI plus "mex".
						ServiceMetadataBehavior serviceMetadataBehavior = secHost.Description.Behaviors.Find<ServiceMetadataBehavior>() ?? new ServiceMetadataBehavior();
						serviceMetadataBehavior.HttpsGetEnabled = true;
						secHost.Description.Behaviors.Add(serviceMetadataBehavior);
						secHost.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexHttpsBinding(), "mex");

						// Real-time SOAP is served at RtSoapExt and batch MTOM SOAP at
						// BatchSoapExt, both relative to the host's base URI.
						secHost.AddServiceEndpoint(typeof(ISOAP), wsSoapSecureBinding, RTConfig.Instance.RtSoapExt);
						secHost.AddServiceEndpoint(typeof(IMTOM), mtomSoapSecureBinding, RTConfig.Instance.BatchSoapExt);

						// Binding for the MIME endpoints; Streamed transfer hands request bodies
						// to the service as streams instead of buffering them whole.
						WebHttpBinding wcfWebHttpBinding = new WebHttpBinding
						{
							MaxBufferSize = Int32.MaxValue,
							MaxReceivedMessageSize = Int32.MaxValue,
							TransferMode = TransferMode.Streamed
						};
						// Every quota is raised to its maximum except element nesting depth, which
						// stays at 32.
						XmlDictionaryReaderQuotas xmlRead = new XmlDictionaryReaderQuotas()
						{
							MaxStringContentLength = Int32.MaxValue,
							MaxArrayLength = Int32.MaxValue,
							MaxBytesPerRead = Int32.MaxValue,
							MaxNameTableCharCount = Int32.MaxValue,
							MaxDepth = 32
						};
						wcfWebHttpBinding.ReaderQuotas = xmlRead;
						// Transport mode means HTTPS. ClientCredentialType None means the
						// transport asks for no client credential on these endpoints.
						wcfWebHttpBinding.Security.Mode = WebHttpSecurityMode.Transport;
						wcfWebHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;

						// When the real-time and batch MIME names are equal, one endpoint serves
						// both, because two endpoints at the same address would collide.
						if (RTConfig.Instance.RtMimeExt == RTConfig.Instance.BatchMimeExt)
						{
							secHost.AddServiceEndpoint(typeof(IMIME), wcfWebHttpBinding, RTConfig.Instance.RtMimeExt).Behaviors
								.Add(new WebHttpBehavior());
						}
						else
						{
							secHost.AddServiceEndpoint(typeof(IMIME), wcfWebHttpBinding, RTConfig.Instance.RtMimeExt).Behaviors
								.Add(new WebHttpBehavior());
							secHost.AddServiceEndpoint(typeof(IMIME), wcfWebHttpBinding, RTConfig.Instance.BatchMimeExt).Behaviors
								.Add(new WebHttpBehavior());
						}
						// Open starts listening; a failure here raises the CommunicationException
						// handled below.
						secHost.Open();
						_logger.Info("Secure host open in " + secHost.BaseAddresses.FirstOrDefault()?.AbsoluteUri);
					}
					#endregion "SOAP"

					#region MTLS

					// mTLS host: the same contracts, but callers prove identity with a client
					// certificate during the TLS handshake instead of a username token.
					if (!string.IsNullOrWhiteSpace(RTConfig.Instance.MTLSPort))
					{
						WSHttpBinding mSoapBinding = new WSHttpBinding
						{ //wsSoapMTLSBinding
							MaxBufferPoolSize = Int32.MaxValue,
							MaxReceivedMessageSize = Int32.MaxValue,
							ReaderQuotas = new XmlDictionaryReaderQuotas
							{
								MaxStringContentLength = Int32.MaxValue,
								MaxArrayLength = Int32.MaxValue,
								MaxBytesPerRead = Int32.MaxValue,
								MaxNameTableCharCount = Int32.MaxValue,
								MaxDepth = 32
							}
						};

						mSoapBinding.Security.Mode = SecurityMode.Transport;
						// The Certificate credential type makes HTTPS demand a client certificate
						// for the SOAP endpoints.
						mSoapBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;

						//Add certificate authentication

						//Certificate Validation
						mTLSHost.Credentials.ClientCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
						mTLSHost.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = new ClientCertificateCustomValidator();
						
						ServiceMetadataBehavior smb = mTLSHost.Description.Behaviors.Find<ServiceMetadataBehavior>() ?? new ServiceMetadataBehavior();
						smb.HttpsGetEnabled = true;
						mTLSHost.Description.Behaviors.Add(smb);

						// Failed authentication and authorization attempts on this host are
						// written to the Windows Application event log.
						ServiceSecurityAuditBehavior securityAudit = new ServiceSecurityAuditBehavior { AuditLogLocation = AuditLogLocation.Application, ServiceAuthorizationAuditLevel = AuditLevel.Failure, MessageAuthenticationAuditLevel = AuditLevel.Failure };
						mTLSHost.Description.Behaviors.Add(securityAudit);
						mTLSHost.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexHttpsBinding(), "mex");

						// One WSHttpBinding serves both SOAP contracts. Its default encoding is
						// text, so the batch contract gets no MTOM encoder on this host, unlike on
						// secHost.
						mTLSHost.AddServiceEndpoint(typeof(ISOAP), mSoapBinding, RTConfig.Instance.RtSoapExt);
						mTLSHost.AddServiceEndpoint(typeof(IMTOM), mSoapBinding, RTConfig.Instance.BatchSoapExt);

						#region "MIME"
						WebHttpBinding mimeBinding = new WebHttpBinding
						{
							MaxBufferSize = Int32.MaxValue,
							MaxReceivedMessageSize = Int32.MaxValue,
							TransferMode = TransferMode.Streamed,
							ReaderQuotas = new XmlDictionaryReaderQuotas
							{
								MaxStringContentLength = Int32.MaxValue,
								MaxArrayLength = Int32.MaxValue,
								MaxBytesPerRead = Int32.MaxValue,
								MaxNameTableCharCount = Int32.MaxValue,
								MaxDepth = 32
							}
						};
						// The MIME endpoints on this host also require a client certificate.
						mimeBinding.Security.Mode = WebHttpSecurityMode.Transport;
						mimeBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Certificate;
						if (RTConfig.Instance.RtMimeExt == RTConfig.Instance.BatchMimeExt)
						{
							mTLSHost.AddServiceEndpoint(typeof(IMIME), mimeBinding, RTConfig.Instance.RtMimeExt).Behaviors.Add(new WebHttpBehavior());
						}
						else
						{
							mTLSHost.AddServiceEndpoint(typeof(IMIME), mimeBinding, RTConfig.Instance.RtMimeExt).Behaviors.Add(new WebHttpBehavior());
							mTLSHost.AddServiceEndpoint(typeof(IMIME), mimeBinding, RTConfig.Instance.BatchMimeExt).Behaviors.Add(new WebHttpBehavior());
						}
						#endregion
						mTLSHost.Open();
						_logger.Info("Secure mTLS host open in " + mTLSHost.BaseAddresses.FirstOrDefault()?.AbsoluteUri);
					}
					#endregion

					#endregion
				}
				else
				{
					// Trial Mode.  Open an unsecured host
					_logger.Error("Trial license. Secure host cannot be opened. Unsecured test host will be opened.");
					// In evaluation mode with no TestPort, the configured Port is reused for plain
					// HTTP; for example, Port "8443" becomes the test port, and RTConfig.TestPort
					// is overwritten.
					if (String.IsNullOrWhiteSpace(RTConfig.Instance.TestPort))
					{
						RTConfig.Instance.TestPort = RTConfig.Instance.Port;
					}

					if (!String.IsNullOrWhiteSpace(RTConfig.Instance.TestPort))
					{
						host = new ServiceHost(typeof(RealTime),
							new Uri("http://" + RTConfig.Instance.BaseAddress.TrimEnd(new char[] { '/' }) + ":" +
									RTConfig.Instance.TestPort + "/"));
						host.Faulted += OnServiceFaulted;
						host.UnknownMessageReceived += OnServiceUnknownMessageReceived;
					}
				}
			}

			catch (CommunicationException ex)
			{
				_logger.Info("Secure host open errored");
				_logger.Error(ex);
				if (!License.IsEvaluation)
				{
					// The host that failed to open is aborted; one already open keeps serving.
					if (secHost?.State != CommunicationState.Opened)
					{
						secHost?.Abort();
					}
					if (mTLSHost?.State != CommunicationState.Opened)
					{
						mTLSHost?.Abort();
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Info("Secure host open errored");
				_logger.Error(ex);
			}

			// Setup Unsecured Host

			try
			{
				// Test host: configured and opened only when unsecured access is allowed and
				// TestPort is set, for both evaluation and full licenses.
				if (RTConfig.Instance.AllowUnsecured && !string.IsNullOrWhiteSpace(RTConfig.Instance.TestPort))
				{
					#region "SOAP"
					CustomBinding wsSoapBinding = new CustomBinding();
					CustomBinding mtomSoapBinding = new CustomBinding();

					TextMessageEncodingBindingElement soap12 = new TextMessageEncodingBindingElement
					{
						MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None)
					};
					wsSoapBinding.Elements.Add(soap12);

					// MessageVersion.Soap12 is SOAP 1.2 without addressing, the same version the
					// text encoder uses.
					MtomMessageEncodingBindingElement mtom = new MtomMessageEncodingBindingElement
					{
						MessageVersion = MessageVersion.Soap12,
						MaxBufferSize = Int32.MaxValue
					};
					mtomSoapBinding.Elements.Add(mtom);

					TransportSecurityBindingElement securityUsernamePasswordNoTimestamp = SecurityBindingElement.CreateUserNameOverTransportBindingElement(); //transportSecurity
					// AllowInsecureTransport lets the username-over-transport element run over
					// plain HTTP instead of requiring HTTPS.
					securityUsernamePasswordNoTimestamp.AllowInsecureTransport = true;
					securityUsernamePasswordNoTimestamp.IncludeTimestamp = false;
					securityUsernamePasswordNoTimestamp.MessageSecurityVersion = MessageSecurityVersion.WSSecurity10WSTrustFebruary2005WSSecureConversationFebruary2005WSSecurityPolicy11BasicSecurityProfile10;
					wsSoapBinding.Elements.Add(securityUsernamePasswordNoTimestamp);
					wsSoapBinding.Elements.Add(new HttpTransportBindingElement
					{
						MaxBufferSize = Int32.MaxValue,
						MaxReceivedMessageSize = Int32.MaxValue
					});

					// The MTOM binding gets its own security element instance, with the same
					// settings as the SOAP one.
					var mSoapSecurityUsernamePasswordNoTimestamp = SecurityBindingElement.CreateUserNameOverTransportBindingElement();
					mSoapSecurityUsernamePasswordNoTimestamp.AllowInsecureTransport = true;
					mSoapSecurityUsernamePasswordNoTimestamp.IncludeTimestamp = false;
					mSoapSecurityUsernamePasswordNoTimestamp.MessageSecurityVersion = MessageSecurityVersion.WSSecurity10WSTrustFebruary2005WSSecureConversationFebruary2005WSSecurityPolicy11BasicSecurityProfile10;
					mtomSoapBinding.Elements.Add(mSoapSecurityUsernamePasswordNoTimestamp);
					mtomSoapBinding.Elements.Add(new HttpTransportBindingElement
					{
						MaxBufferSize = Int32.MaxValue,
						MaxReceivedMessageSize = Int32.MaxValue
					});

					// Sets the target namespace used in this host's generated WSDL.
					host.Description.Namespace = "http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd";
					host.AddServiceEndpoint(typeof(ISOAP), wsSoapBinding, RTConfig.Instance.RtSoapExt); //Interface v. address type
					host.AddServiceEndpoint(typeof(IMTOM), mtomSoapBinding, RTConfig.Instance.BatchSoapExt);
					#endregion "SOAP"

					#region "MIME"
					WebHttpBinding mimeBinding = new WebHttpBinding
					{
						MaxBufferSize = Int32.MaxValue,
						MaxReceivedMessageSize = Int32.MaxValue,
						TransferMode = TransferMode.Streamed
					};
					var xmlRead = new XmlDictionaryReaderQuotas()
					{
						MaxStringContentLength = Int32.MaxValue,
						MaxArrayLength = Int32.MaxValue,
						MaxBytesPerRead = Int32.MaxValue,
						MaxNameTableCharCount = Int32.MaxValue,
						MaxDepth = 32
					};
					mimeBinding.ReaderQuotas = xmlRead;
					if (RTConfig.Instance.RtMimeExt == RTConfig.Instance.BatchMimeExt)
					{
						host.AddServiceEndpoint(typeof(IMIME), mimeBinding, RTConfig.Instance.RtMimeExt).Behaviors.Add(new WebHttpBehavior());
					}
					else
					{
						host.AddServiceEndpoint(typeof(IMIME), mimeBinding, RTConfig.Instance.RtMimeExt).Behaviors.Add(new WebHttpBehavior());
						host.AddServiceEndpoint(typeof(IMIME), mimeBinding, RTConfig.Instance.BatchMimeExt).Behaviors.Add(new WebHttpBehavior());
					}
					#endregion "MIME"

					// WSDL is served by plain HTTP GET because this host has only an HTTP base
					// address.
					var serviceMetadataBehavior = new ServiceMetadataBehavior { HttpGetEnabled = true };
					host.Description.Behaviors.Add(serviceMetadataBehavior);

					ServiceCredentials serviceCredentials = new ServiceCredentials();
					serviceCredentials.UserNameAuthentication.UserNamePasswordValidationMode = UserNamePasswordValidationMode.Custom;
					serviceCredentials.UserNameAuthentication.CustomUserNamePasswordValidator = new UserPasswordCustomValidator();
					host.Description.Behaviors.Add(serviceCredentials);

					// Only the HTTP help page needs turning off here, since this host has no HTTPS
					// address.
					host.Description.Behaviors.Find<ServiceDebugBehavior>().HttpHelpPageEnabled = false;

					// On the test host, security auditing is added only in DebugMode, while the
					// mTLS host always has it.
					if (RTConfig.Instance.DebugMode)
					{
						ServiceSecurityAuditBehavior securityAudit = new ServiceSecurityAuditBehavior
						{
							AuditLogLocation = AuditLogLocation.Application,
							ServiceAuthorizationAuditLevel = AuditLevel.Failure,
							MessageAuthenticationAuditLevel = AuditLevel.Failure
						};
						host.Description.Behaviors.Add(securityAudit);
					}

					host.Open();
					_logger.Info("Unsecure host open in " + host.BaseAddresses.FirstOrDefault()?.AbsoluteUri);
				}
			}
			catch (CommunicationException ex)
			{
				_logger.Info("Unsecure host open errored");
				_logger.Error(ex);
				// Abort releases the partly opened host. This condition always holds here, because
				// this code can only throw when AllowUnsecured is set.
				if (RTConfig.Instance.AllowUnsecured)
				{
					host?.Abort();
				}
			}
			catch (Exception ex)
			{
				_logger.Info("Unsecure host open errored");
				_logger.Error(ex);
			}

			#endregion "General"
		}

		/// <summary>
		/// Closes the test, secure and mTLS hosts in that order, each in its own try, so one failed
		/// Close does not keep the others open. Close lets in-progress calls finish, while Abort
		/// tears a host down at once. Each field is set to null either way, so a later Start builds
		/// fresh hosts.
		/// </summary>
		internal static void Stop()
		{
			_logger.Info("Reatime Server Stopping...");

			try
			{
				if (host != null)
				{
					host.Close();
					host = null;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				host.Abort();
				host = null;
			}
			try
			{
				if (secHost != null)
				{
					secHost.Close();
					secHost = null;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				secHost.Abort();
				secHost = null;
			}
			try
			{
				if (mTLSHost != null)
				{
					mTLSHost.Close();
					mTLSHost = null;
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
				mTLSHost.Abort();
				mTLSHost = null;
			}

			_logger.Info("Reatime Server Stopped...");
		}

		/// <summary>
		/// Runs when a host receives a message that matches no endpoint operation. It logs the SOAP
		/// action and the full XML, and any error is caught and logged so nothing escapes the
		/// event.
		/// </summary>
		private static void OnServiceUnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
		{
			try
			{
				//Action: http://www.caqh.org/SOAP/WSDL/CORERule2.2.0.xsd/ISOAP/ClientRequestResponse
				var soapAction = e.Message?.Headers?.Action;
				var soapMessage = GetMessageBody(e.Message);
				_logger.Info("Realtime Server UnknownMessageReceived");
				_logger.Info("Message");
				_logger.Info(soapMessage);
				_logger.Info(soapAction);
			}
			catch (Exception eX)
			{
				_logger.Error(eX, "Realtime Server OnServiceUnknownMessageReceived Error");
			}
		}

		private static string GetMessageBody(System.ServiceModel.Channels.Message message)
		{
			// A null message is logged as a fixed marker text.
			if (message == null)
				return "[Empty Message]";

			// A Message can be read only once, and this call consumes the original. The buffered
			// copy holds the content, so a fresh message can be created from it and written out.
			var buf = message.CreateBufferedCopy(Int32.MaxValue);
			System.ServiceModel.Channels.Message messageCopy = buf.CreateMessage();

			using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
			{
				using (XmlDictionaryWriter writer = XmlDictionaryWriter.CreateTextWriter(stream, System.Text.Encoding.UTF8))
				{
					// Writes the whole envelope, headers and body, as UTF-8 XML text.
					messageCopy.WriteMessage(writer);
					// Flushing before ToArray ensures all buffered output has reached the stream.
					writer.Flush();
					return System.Text.Encoding.UTF8.GetString(stream.ToArray());
				}
			}
		}

		private static void OnServiceFaulted(object sender, EventArgs e)
		{
			// Only logged: a faulted host stays faulted and is not reopened here. Its Close in
			// Stop then throws, and that host is aborted instead.
			_logger.Error("Reatime Server Faulted");
		}

		#region Updater section
		/// <summary>
		/// Checks for a newer release of this product using the executing assembly's version. No
		/// message box is shown by default, and any error is only logged.
		/// </summary>
		private static void CheckForUpdates(bool showResultInMessageBox = false)
		{
			try
			{
				Version version = Assembly.GetExecutingAssembly().GetName().Version;

				CheckForUpdate.CheckForNewVersion("HIPAARealTimeServer", null, version, showResultInMessageBox);
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}
		}

		#endregion Updater section
	}
}
