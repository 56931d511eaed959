/*
 * Reads, writes and checks signed XML license files stored through AtlasFile, and talks to a
 * remote licensing service over WCF to activate a license, refresh it or list related licenses.
 * Activation and validation follow the same path: ResolveAddressAndSetBinding picks the endpoint
 * and binding security, a LicensingClient is built and given credentials, and any returned XML is
 * checked by VerifyXmlDocument against the embedded public key before it is saved under the
 * machine user's file name. A separate date file records the latest day seen. SaveDate only moves
 * that day forward and GetDate never reports a day before today, and OfflineLicenseValidation
 * compares that day with the license expiry when the service cannot be reached. Each method that
 * builds a proxy closes it through CloseProxy in a finally block. ActivateLicense and
 * ValidateLicense report most failures as error text inside the returned License, while
 * GetRelatedLicenses reports them by throwing.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using global::System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Net;
using RalsaZo.Atlas.LicensingProxy;
using RalsaZo.Atlas.LicensingContracts;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Linq;
using System.Management;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.ServiceType;

namespace RalsaZo.Atlas.Common.LicensingUtilities
{
	public static class LicUtil
	{
		public const bool LIVE_ENVIRONMENT = true;

		/// <summary>
		/// Name of the root element. ValidateLicense and GetRelatedLicenses send the document's
		/// top-level element of this name to the service.
		/// </summary>
		public const string LICENSE_XML_ELEMENT = "License";
        /// <summary>
        /// Customer name
        /// </summary>
        public const string LICENSE_COMPANY_XML_ELEMENT = "LicenseCompany";
        /// <summary>
        /// The element names below are looked up with GetElementsByTagName, which matches at any
        /// depth, so the first element with each name is used wherever it sits in the document.
        /// </summary>
        public const string LICENSE_KEY_XML_ELEMENT = "LicenseKey";
        public const string HARDWARE_ID_XML_ELEMENT = "HardwareId";
        public const string EXPIRY_DATE_XML_ELEMENT = "ExpiryDate";
        public const string LICENSE_TYPE_XML_ELEMENT = "LicenseType";
        /// <summary>
        /// When a returned or stored license holds this element, its text becomes the error
        /// reported to the caller in place of a success.
        /// </summary>
        public const string ERROR_MSG_XML_ELEMENT = "ErrorMsg";
        public const string FIRST_NAME_XML_ELEMENT = "FirstName";
        public const string LAST_NAME_XML_ELEMNET = "LastName";
        public const string EMAIL_XML_ELEMENT = "Email";
        public const string BUILD_NO_XML_ELEMENT = "BuildNumber";
        public const string DISABLE_UPLOAD_XML_ELEMENT = "DisableUpload";
        public const string DISABLE_AUTOMATION_XML_ELEMENT = "DisableAutomation";
        /// <summary>
        /// Indicates the features associated with the license.
        /// </summary>
        public const string LICENSE_CAPABILITIES = "LicenseCapabilities";
        /// <summary>
        /// ValidateFileName compares this element with the machine user name, ignoring case; a
        /// license whose value differs is treated as invalid.
        /// </summary>
        public const string MACHINE_USER_NAME = "MachineUserName";
        public const string MACHINE_USER_DOMAIN_NAME = "MachineUserDomainName";
        public const string CONCURRENT_USER_LIMIT = "ConcurrentUserLimit";
		public const string DEFAULT_ERROR_MSG = "Error activating license. Please contact support.";
        public const string LICENSE_EXPIRED_MSG = "Your license has expired. Please enter a new license key.";
        /// <summary>
        /// ErrorMsgMaintenanceLapsed fills this with {0} as the current build, {1} as the major
        /// version and {2} as the minor version.
        /// </summary>
        public const string MAINTENANCE_LAPSED_MSG = "Your Atlas maintenance agreement has lapsed and you are not licensed to run build {0} of Atlas {1}.{2}. Please roll back to your previously installed version.";
        public const string LICENSE_DISABLED_MSG = "Your license have been disabled. Please contact support.";
        public const string NUMBER_OF_ACTIVATIONS_EXCEEDED_MSG = "The number of activations exceeded the allowed limit. Please contact support.";
        public const string INVALID_LICENSE_MSG = "Invalid license. Please contact support.";
        public const string CORRUPTED_LICENSE_MSG = "License corrupted. Please contact support.";
        /// <summary>
        /// This constant is used to get a license file with the file name <c>lic.atlaslic</c>
        /// located in the <see cref="AtlasFile.AtlasIOLocation.AppData"/> folder.
        /// </summary>
        public const string DEFAULT_LICENSE_FILENAME = "lic";
        /// <summary>
        /// This constant is used to get a license file and define a license file extension.
        /// </summary>
        public const string DEFAULT_LICENSE_FILE_EXTENSION = ".atlaslic";
        /// <summary>
        /// Holds the latest day written by SaveDate, serialized with BinaryFormatter after passing
        /// through DPAPI.Encrypt; GetDate reads it back in the reverse order.
        /// </summary>
        public const string DATE_FILENAME = "settings.atlas";
        /// <summary>
        /// RSA public key in XML form. GetPublicKey loads it, and every signature check in this
        /// class uses that key.
        /// </summary>
        private const string PUB_KEY = "<RSAKeyValue><Modulus>kySKKClCSHutr1P4hsGq2mzHxFQTNBUxCgn5n2N7Ler+n4FUcIGCosHlcQ38PP+9wOV2+vako3EZKrPbEHTFOeoj97thV3UCuRntTlcv32lj12Kbh0NHPDwzKlbAsYoQK8sukGcRQ5PQGeSpmMyFC3lh/7qo/ZPslbrFvbE4Ock=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
		/// <summary>
		/// Returns true only when the document holds an XML-DSig Signature element and that
		/// signature checks out against key. A missing signature, a malformed one or any exception
		/// during the check gives false instead of an exception.
		/// </summary>
		public static bool VerifyXmlDocument(RSA key, XmlDocument doc)
		{
			bool ret;
			SignedXml signedXml = new SignedXml(doc);
			try
			{
				// Only the first Signature element is checked. When there is none, the indexer
				// yields null and LoadXml throws, which the catch turns into false.
				XmlNode signatureNodes = doc.GetElementsByTagName("Signature", "http://www.w3.org/2000/09/xmldsig#")[0];
				signedXml.LoadXml((XmlElement)signatureNodes);
				ret = signedXml.CheckSignature(key);
			}
			catch
			{
				ret = false;
			}
			return ret;
		}

        /// <summary>
        /// Reads lic.atlaslic from AppData; the empty domain name keeps the file name free of an @
        /// suffix.
        /// </summary>
        public static XmlDocument GetLicenseFile()
        {
            return GetLicenseFile(DEFAULT_LICENSE_FILENAME, string.Empty, AtlasFile.AtlasIOLocation.AppData);
        }

        public static XmlDocument GetLicenseFile(string licenseFileName, string licenseFileDomainName,
                                                 AtlasFile.AtlasIOLocation location)
        {
            // A null domain and an empty one lead to the same file name; this early return only
            // skips building the intermediate string.
            if (licenseFileDomainName == null)
            {
                return AtlasFile.Load(licenseFileName + DEFAULT_LICENSE_FILE_EXTENSION, location);
            }

            string licenseFileNameWithDomainName = string.Empty;
            if (string.IsNullOrEmpty(licenseFileDomainName))
            {
                licenseFileNameWithDomainName = licenseFileName;
            }
            else
            {
                licenseFileNameWithDomainName = string.Format("{0}@{1}", licenseFileName, licenseFileDomainName);
            }
            return AtlasFile.Load(licenseFileNameWithDomainName + DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        public static void SaveLicenseFile(XmlDocument doc)
        {
            SaveLicenseFile(doc, LicUtil.DEFAULT_LICENSE_FILENAME, AtlasFile.AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Appends .atlaslic to licenseFileName, so callers pass the bare name, or name@domain in
        /// the form GetLicenseFile builds, without an extension.
        /// </summary>
        public static void SaveLicenseFile(XmlDocument doc, string licenseFileName, AtlasFile.AtlasIOLocation location)
        {
            AtlasFile.SaveWithBak(doc, licenseFileName + DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        public static void RemoveLicenseFile()
        {
            RemoveLicenseFile(LicUtil.DEFAULT_LICENSE_FILENAME, AtlasFile.AtlasIOLocation.AppData);
        }

        public static void RemoveLicenseFile(string licenseFileName, AtlasFile.AtlasIOLocation location)
        {
            AtlasFile.Delete(licenseFileName + DEFAULT_LICENSE_FILE_EXTENSION, location);
        }

        /// <summary>
        /// Each call creates a new provider loaded from PUB_KEY. It holds only the modulus and
        /// exponent, so it can verify signatures but not create them.
        /// </summary>
        public static RSACryptoServiceProvider GetPublicKey()
        {
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            key.FromXmlString(PUB_KEY);
            return key;
        }

	    public static void SaveDate(bool firstTime)
	    {
            SaveDate(firstTime, AtlasFile.AtlasIOLocation.AppData);
	    }

	    /// <summary>
	    /// Rewrites the date file with today's date when firstTime is set, or when a stored day
	    /// exists and is not after today. Because GetDate raises past days to today, a stored day
	    /// in the future is left in place, and nothing is written when there is no date file and
	    /// firstTime is false. For example, a stored day three days ahead of today leaves the file
	    /// unchanged, so the recorded day never moves backward.
	    /// </summary>
	    public static void SaveDate(bool firstTime, AtlasFile.AtlasIOLocation location)
        {
            DateTime? date = GetDate(location);
            if (firstTime || (date.HasValue && DateTime.Today.CompareTo(date.Value) >= 0))
            {
                // The old file is deleted first so the write starts from an empty file.
                // OpenOrCreate on its own would leave any longer earlier content past the new
                // bytes.
                DeleteDateFile(location);
                using (AtlasFileStream fs = AtlasFile.OpenStream(DATE_FILENAME, FileMode.OpenOrCreate, FileAccess.ReadWrite, location))
                {
                    BinaryFormatter converter = new BinaryFormatter();
                    // Today's ticks are written as a decimal string, passed through DPAPI.Encrypt,
                    // as the single serialized object; GetDate undoes these steps in reverse.
                    converter.Serialize(fs, DPAPI.Encrypt(DateTime.Today.Ticks.ToString()));
                    fs.Close();
                }
            }
        }

        public static void DeleteDateFile(AtlasFile.AtlasIOLocation location)
        {
            AtlasFile.Delete(DATE_FILENAME, location);
        }

        public static DateTime? GetDate()
        {
            return GetDate(AtlasFile.AtlasIOLocation.AppData);
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read, decrypted or parsed; the
        /// failure is logged. Otherwise it returns the stored day, raised to today if it is
        /// earlier. For example, a stored date of yesterday comes back as today, while one a week
        /// ahead comes back unchanged.
        /// </summary>
        public static DateTime? GetDate(AtlasFile.AtlasIOLocation location)
        {
            DateTime? date = null;
            try
            {
                if (AtlasFile.FileExists(DATE_FILENAME, location))
                {
                    using (AtlasFileStream fs = AtlasFile.OpenStream(DATE_FILENAME, FileMode.Open, FileAccess.Read, location))
                    {
                        BinaryFormatter converter = new BinaryFormatter();
                        // NoTypesBinder throws for any type the formatter asks it to bind, so such
                        // a stream fails into the catch below instead of loading.
                        converter.Binder = new NoTypesBinder();
                        string ticks = DPAPI.Decrypt(converter.Deserialize(fs).ToString());
                        date = new DateTime(long.Parse(ticks));
                        fs.Close();
                    }
                    // Raises an earlier stored day to today, so the value returned is never before
                    // the current date.
                    if (date.Value.CompareTo(DateTime.Today) < 0)
                        date = DateTime.Today;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed. Callers then see null, which SaveDate and
                // OfflineLicenseValidation treat as no stored date.
                AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, e, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);
            }            

            return date;
        }

        /// <summary>
        /// The date file only holds a string, so no other type may be bound while reading it.
        /// </summary>
        private sealed class NoTypesBinder : SerializationBinder
        {
            /// <summary>
            /// Throws for every assembly and type name, so no type can be resolved while this
            /// binder is in place.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                throw new SerializationException("Unexpected type in date file: " + typeName);
            }
        }

        /// <summary>
        /// Reads the first FirstName element of the default license file, and returns an empty
        /// string when there is no file or no such element.
        /// </summary>
        public static string GetFirstName()
        {
            XmlDocument licenseDoc = GetLicenseFile();
            string restoredFirstName = string.Empty;

            // Both checks are needed, because the [0] indexer yields null rather than throwing
            // when the element is absent.
            if (licenseDoc != null && licenseDoc.GetElementsByTagName(FIRST_NAME_XML_ELEMENT)[0] != null)
            {
                restoredFirstName = licenseDoc.GetElementsByTagName(FIRST_NAME_XML_ELEMENT)[0].InnerText;
            }

            return restoredFirstName;
        }

        /// <summary>
        /// Same lookup as GetFirstName, applied to the LastName element, with the same empty-string
        /// result when it is absent.
        /// </summary>
        public static string GetLastName()
        {
            XmlDocument licenseDoc = GetLicenseFile();
            string restoredLastName = string.Empty;

            if (licenseDoc != null && licenseDoc.GetElementsByTagName(LAST_NAME_XML_ELEMNET)[0] != null)
            {
                restoredLastName = licenseDoc.GetElementsByTagName(LAST_NAME_XML_ELEMNET)[0].InnerText;
            }

            return restoredLastName;
        }

        /// <summary>
        /// Same lookup as GetFirstName, applied to the LicenseKey element of the default license
        /// file.
        /// </summary>
        public static string GetLicenseKey()
        {
            XmlDocument licenseDoc = GetLicenseFile();
            string restoredLicenseKey = string.Empty;

            if (licenseDoc != null && licenseDoc.GetElementsByTagName(LICENSE_KEY_XML_ELEMENT)[0] != null)
            {
                restoredLicenseKey = licenseDoc.GetElementsByTagName(LICENSE_KEY_XML_ELEMENT)[0].InnerText;
            }

            return restoredLicenseKey;
        }

        /// <summary>
        /// Returns -1 when there is no license file or the capabilities element is missing or
        /// empty. Otherwise the text is parsed as a 16-bit signed number and widened to int, so
        /// "12" gives 12, while non-numeric text or a value above 32767 throws.
        /// </summary>
        public static int GetLicCapabilities()
        {
            XmlDocument licenseDoc = GetLicenseFile();
            string licCapabilities = string.Empty;

            if (licenseDoc != null && licenseDoc.GetElementsByTagName(LICENSE_CAPABILITIES)[0] != null)
            {
                licCapabilities = licenseDoc.GetElementsByTagName(LICENSE_CAPABILITIES)[0].InnerText;
            }

            if (licCapabilities.Length.Equals(0))
            { 
                return -1;
            }

            return Convert.ToInt16(licCapabilities);
        }

        /// <summary>
        /// The expiry is stored as DateTime ticks written as text, and long.Parse throws on any
        /// other content. The result is null only when the file or the element is missing.
        /// </summary>
        public static DateTime? GetExpiryDate()
        {
            XmlDocument licenseDoc = GetLicenseFile();
            DateTime? dtExpiryDate = null; 

            if (licenseDoc != null && licenseDoc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0] != null)
            {   
               dtExpiryDate = new DateTime(long.Parse(licenseDoc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0].InnerText));
            }
            
            return dtExpiryDate;
        }

        /// <summary>
        /// Throws when the LicenseType element is missing, because the null indexer result is
        /// dereferenced, or when its text names no LicType member. Enum.Parse accepts either the
        /// member name or its number.
        /// </summary>
        public static LicType GetLicType(XmlDocument licenseDoc)
        {
            return (LicType)Enum.Parse(typeof(LicType), licenseDoc.GetElementsByTagName(LICENSE_TYPE_XML_ELEMENT)[0].InnerText);
        }

        public static License ActivateLicense(License licenseDetails, string userName, string userDomainName,
		    string proxyUserName, string proxyDomain, string proxyPassword, AtlasFile.AtlasIOLocation location, 
            bool enableClientSideAuthentication, bool disableSecurity, string serviceConfig, string dataPlatform)
		{
			LicensingClient proxy = null;
			String err = null;
            XmlDocument licenseDoc = null;

            try
            {
                // An empty key skips the service call entirely, and the License returned then has
                // no XML and only this error.
                if (String.IsNullOrEmpty(licenseDetails.LicenseKey))
                {
                    err = "A license key is required for activation. If obtaining a key from a license pool, " +
                          "all keys might have been allocated.";
                }
                else
                {
                    WSHttpBinding wsHttpBinding = new WSHttpBinding();
                    
                    if (string.IsNullOrEmpty(userName))
                    {
                        // Thrown inside the try, so the general catch below turns it into
                        // ex.ToString() as the error text instead of passing it to the caller.
                        throw new Exception("Machine user name cannot be null or empty");
                    }

                    // The service reads these fields by position, and UpdateLicense sends the same
                    // positions. Keep the order in step with ValidateLicense.
                    object[] customFields = { licenseDetails.FirstName, licenseDetails.LastName,
                                              licenseDetails.Email, userName, userDomainName,
                                              serviceConfig, dataPlatform};

                    // This call sets the security of wsHttpBinding, so it must run before the
                    // binding is handed to the LicensingClient.
                    EndpointAddress endpointAddress = ResolveAddressAndSetBinding(wsHttpBinding, enableClientSideAuthentication, disableSecurity);

                    proxy = new LicensingClient(wsHttpBinding, endpointAddress);

                    if (enableClientSideAuthentication)
                    {
                        // Looks up the client certificate by subject name in the local machine's
                        // personal store. The call throws when nothing matches, and the general
                        // catch below handles that.
                        proxy.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "www.vendor_licensing.example");
                    }
                    else
                    {
                        //http://stackoverflow.com/questions/8017564/operationcontext-securitycontext-windowsidentity-gives-permission-denied
                        proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                    }

                    // customFields is sent along with the hardware id, the key and the build
                    // number; a null reply is treated as an unknown key.
                    XmlElement license = proxy.ActivateLicense(licenseDetails.HardwareId, licenseDetails.LicenseKey, 
                                                                licenseDetails.BuildNum, customFields);

                    if (license == null)
                        err = "Incorrect activation key";
                    else
                    {
                        licenseDoc = new XmlDocument();
                        // licenseDoc is assigned before the signature check. The License returned
                        // at the end therefore carries the server's XML even when verification
                        // fails or the reply holds an ErrorMsg, and err tells the caller which
                        // case applies.
                        licenseDoc.LoadXml(license.OuterXml);

                        if (VerifyXmlDocument(LicUtil.GetPublicKey(), licenseDoc))
                        {
                            if (licenseDoc.GetElementsByTagName(LicUtil.ERROR_MSG_XML_ELEMENT).Count == 0 )
                            {
                                // Same naming as GetLicenseFile(userName, userDomainName,
                                // location), so ValidateLicense later finds this file.
                                string licFileName = string.IsNullOrEmpty(userDomainName) 
                                    ? userName 
                                    : string.Format("{0}@{1}", userName, userDomainName);
                                LicUtil.SaveLicenseFile(licenseDoc, licFileName, location);
                                // firstTime set to true rewrites the date file with today,
                                // whatever day it held before.
                                LicUtil.SaveDate(true, location);
                                // When a domain is given, a file named after the bare user name is
                                // deleted. The existence check always looks in the Common
                                // location, not in location.
                                if (!string.IsNullOrEmpty(userDomainName))
                                {
                                    licFileName = userName + DEFAULT_LICENSE_FILE_EXTENSION;
                                    if (AtlasFile.FileExists(licFileName, AtlasFile.AtlasIOLocation.Common))
                                    {
                                        LicUtil.RemoveLicenseFile(userName, AtlasFile.AtlasIOLocation.Common);
                                    }
                                }
                            }
                            else
                            {
                                err = licenseDoc.GetElementsByTagName(LicUtil.ERROR_MSG_XML_ELEMENT)[0].InnerText;
                            }
                        }
                        else
                        {
                            err = "License verfication error. Please retry.";
                        }    
                    }
                }
            }
            catch (MessageSecurityException messageSecurityException)
            {
                // MessageSecurityException, EndpointNotFoundException and ProtocolException all
                // derive from CommunicationException, so these catches must stay ahead of the
                // CommunicationException catch, which would otherwise take them. A message
                // security fault is reported as a likely clock difference.
                AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, messageSecurityException, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);

                err = "It is possible that your machine's time is out of sync. " + 
                        "If so, please synchronize the time using Internet time. " +
                        "If that does not fix it, please check the RalsaZo event logs for more details.";
            }
            catch (TimeoutException e)
            {
                // TimeoutException does not derive from CommunicationException, so it needs its
                // own catch.
                AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, e, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);

                err = "Activation timed out. Please try again later. If the problem persists, please contact support@vendor.example.";
            }
            catch (EndpointNotFoundException e1)
            {
                AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, e1, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);

                err = "An internet connection is required for " +
                        "activating Atlas and please ensure that your firewall is enabled for port 80/81 depending " +
                        "on your licensing server configuration. Please check the RalsaZo event logs for more details.";
            }
            catch (ProtocolException protocolException)
            {
                AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, protocolException, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);

                err = "Failed to activate your Atlas license due to a proxy error." +
                      " Please check the RalsaZo event logs for more details.";
            }
            catch (CommunicationException communicationexception)
            {
                AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, communicationexception, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);

                // The exception message comes first, so the specific cause shows above the general
                // connection advice.
                err = communicationexception.Message + Environment.NewLine + Environment.NewLine +
                        "An internet connection is required for " +
                        "activating Atlas and please ensure that your firewall is enabled for port 80/81 depending " +
                        "on your licensing server configuration. Please check the RalsaZo event logs for more details.";
            }
            catch (Exception ex)
            {
                AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);

                // Catches anything not handled above, such as the empty user name check or a
                // failed certificate lookup, and passes the full exception text back as the error.
                err = ex.ToString();
            }
            finally
            {
                // Runs on every path, including early errors where proxy is still null; CloseProxy
                // ignores null.
                CloseProxy(proxy);
            }

            if (licenseDoc != null)
                return new License(licenseDoc.DocumentElement.OuterXml, err);

            return new License(null, err);
        }

	    private static string ErrorMsgMaintenanceLapsed()
        {
            return string.Format(MAINTENANCE_LAPSED_MSG,
                                                          AtlasVersion.Current.Build,
                                                          AtlasVersion.Current.Major,
                                                          AtlasVersion.Current.Minor);

        }
        
		/// <summary>
		/// Checks the license stored for userName, or userName@userDomainName, under location. If
		/// it matches this machine, the method refreshes it through the service's UpdateLicense,
		/// and it falls back to OfflineLicenseValidation when the service cannot be reached. Unlike
		/// in ActivateLicense, an empty userName and any exception other than a communication or
		/// timeout failure during the update reach the caller; the finally block still closes the
		/// proxy for exceptions raised inside the try.
		/// </summary>
		public static License ValidateLicense(License licenseDetails, string userName, string userDomainName,
		    string proxyUserName, string proxyDomain, string proxyPassword, AtlasFile.AtlasIOLocation location, 
            bool enableClientSideAuthentication, bool disableSecurity, string serviceConfig)
        {
            String err = null;
            WSHttpBinding wsHttpBinding = new WSHttpBinding();
			if (string.IsNullOrEmpty(userName))
			{
				// Thrown before the proxy exists and outside any try, so it reaches the caller
				// directly.
				throw new Exception("Machine user name cannot be null or empty");
			}	

            EndpointAddress endpointAddress = ResolveAddressAndSetBinding(wsHttpBinding, enableClientSideAuthentication, disableSecurity);
            LicensingClient proxy = new LicensingClient(wsHttpBinding, endpointAddress);
            XmlDocument newLicenseDoc;
            try
            {
                if (enableClientSideAuthentication)
                {
                    proxy.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "www.vendor_licensing.example");
                }
                else
                {
                    // Without a client certificate, the service certificate must validate through
                    // a chain of trust.
                    proxy.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
                    proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                }


				// A null result means no license has been saved for this user, and that case ends
				// with the activation prompt below.
				XmlDocument licenseDoc = GetLicenseFile(userName, userDomainName, location);
				// Runs before any check, so each validation records today's date when a date file
				// already exists. If there is no date file, nothing is written, because firstTime
				// is false.
				LicUtil.SaveDate(false, location);            

                if (licenseDoc != null)
                {
                    if (VerifyXmlDocument(GetPublicKey(), licenseDoc))
                    {
                        string hardwareId = string.Empty;
                        if (licenseDoc.GetElementsByTagName(HARDWARE_ID_XML_ELEMENT)[0] != null)
                        {
                            hardwareId = licenseDoc.GetElementsByTagName(HARDWARE_ID_XML_ELEMENT)[0].InnerText;
                        }

                        // The stored license must name this machine's hardware id and user name.
                        // Otherwise the service is not contacted, and the stored document is
                        // returned with its own ErrorMsg text, or with INVALID_LICENSE_MSG when it
                        // has none. An empty HardwareId element also fails this check.
                        if (string.IsNullOrEmpty(hardwareId) ||
                            !licenseDetails.HardwareId.Equals(hardwareId) || !ValidateFileName(userName, licenseDoc))
                        {
                            err = licenseDoc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0] != null
                                ? licenseDoc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText
                                : LicUtil.INVALID_LICENSE_MSG;
                            newLicenseDoc = licenseDoc;
                        }
                        else
                        {            
                            try
                            {
                                newLicenseDoc = new XmlDocument();
								// Six entries, against the seven that ActivateLicense sends. Only
								// the user name at index 3 and serviceConfig at index 5 are
								// filled; the other positions are null.
								object[] customFields = { null, null, null, userName, null, serviceConfig };
								// licenseDoc[LICENSE_XML_ELEMENT] is the document's top-level
								// element when that element is named License, and null otherwise.
								XmlElement license = proxy.UpdateLicense(licenseDoc[LICENSE_XML_ELEMENT], licenseDetails.BuildNum, customFields);
                            
                                newLicenseDoc.LoadXml(license.OuterXml);

                                // A reply that fails the signature check is discarded and the
                                // stored license is kept, with err set.
                                if (!VerifyXmlDocument(GetPublicKey(), newLicenseDoc))
                                {
                                    err = "License verfication error. Please retry.";
                                    newLicenseDoc = licenseDoc;
                                }
                                else
                                {
                                    // An ErrorMsg in a verified reply becomes err, yet the reply
                                    // is still written to disk below.
                                    if (newLicenseDoc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT).Count > 0)
                                    {
                                        err = newLicenseDoc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText;
                                    }

                                    string licFileName = string.IsNullOrEmpty(userDomainName)
                                        ? userName
                                        : string.Format("{0}@{1}", userName, userDomainName);
                                    // The old file is removed before the new one is written under
                                    // the same name.
                                    LicUtil.RemoveLicenseFile(licFileName, location);
                                    LicUtil.SaveLicenseFile(newLicenseDoc, licFileName, location);

                                    if (err == null)
                                    {
                                        // The type is read from the stored license, not from the
                                        // reply. For any type other than Customer, a missing date
                                        // file is created here so later offline checks have a date
                                        // to compare with.
                                        if (LicUtil.GetLicType(licenseDoc) != LicType.Customer )
                                        {
                                            DateTime? dtDate = LicUtil.GetDate(location);
                                            if (!dtDate.HasValue)
                                            {
                                                LicUtil.SaveDate(true, location);
                                            }
                                        }

                                        // The reply is checked against this machine in the same
                                        // way as the stored file was. A mismatch sets the
                                        // invalid-license error, even though the reply has already
                                        // been saved.
                                        hardwareId = string.Empty;
                                        if (newLicenseDoc.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0] != null)
                                        {
                                            hardwareId = newLicenseDoc.GetElementsByTagName(LicUtil.HARDWARE_ID_XML_ELEMENT)[0].InnerText;
                                        }

                                        if (string.IsNullOrEmpty(hardwareId) || 
                                            !licenseDetails.HardwareId.Equals(hardwareId) || !ValidateFileName(userName, newLicenseDoc))
                                        {
                                            err = LicUtil.INVALID_LICENSE_MSG;
                                        }                   

                                        // Parsed even when err is already set. A reply without an
                                        // ExpiryDate element throws here, and that exception
                                        // escapes to the caller, because only communication and
                                        // timeout failures are caught below.
                                        DateTime expiryDate = new DateTime(long.Parse(newLicenseDoc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0].InnerText));
                                        if (err == null)
                                        {
                                            // Atlas build date is after the expiry of the maintenance agreement
                                            if (AtlasVersion.BUILD_DATE.Subtract(expiryDate).TotalDays > 0)
                                            {
                                                // For example, a build date one day after the expiry
                                                // gives TotalDays of 1 and selects this message,
                                                // while a build date equal to the expiry gives 0 and
                                                // passes.
                                                err = ErrorMsgMaintenanceLapsed();
                                            }
                                        }

                                    }
                                }
                            }
                            catch (CommunicationException)
                            {
                                // With the service unreachable, the stored license is judged
                                // locally and kept as the result.
                                err = OfflineLicenseValidation(licenseDoc, location);
                                newLicenseDoc = licenseDoc;
                            }
                            catch (TimeoutException)
                            {
                                err = OfflineLicenseValidation(licenseDoc, location);
                                newLicenseDoc = licenseDoc;
                            }
                        }
                    }    
                    else
                    {
                        // A stored file whose signature fails is still returned, with the
                        // corrupted-license message as err.
                        newLicenseDoc = licenseDoc;
                        err = CORRUPTED_LICENSE_MSG;    
                    }                    
                }
                else
                {
                    newLicenseDoc = null;
                    err = "Please activate your copy of Atlas.";
                } 
            }
            finally
            {
                CloseProxy(proxy);
            }

            if (newLicenseDoc != null)
                return new License(newLicenseDoc.DocumentElement.OuterXml, err);

            return new License(null, err);
        }


		/// <summary>
		/// True only when the document has a MachineUserName element whose text equals userName,
		/// ignoring case under the current culture; no file name is involved in the comparison.
		/// </summary>
		public static bool ValidateFileName(string userName, XmlDocument doc)
        {
			return ( doc.GetElementsByTagName(MACHINE_USER_NAME).Count > 0 && doc.GetElementsByTagName(MACHINE_USER_NAME)[0].InnerText.Equals(userName, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Judges a stored license without the service. An ErrorMsg in the document is returned as
        /// it stands. Otherwise, for types other than Customer, a missing date file or a stored day
        /// past the expiry gives LICENSE_EXPIRED_MSG, and for every type a build date past the
        /// expiry gives the maintenance message. Returns null when none of these applies; missing
        /// LicenseType or ExpiryDate elements throw.
        /// </summary>
        public static string OfflineLicenseValidation(XmlDocument doc, AtlasFile.AtlasIOLocation location)
        {
            String err = null;

            if (doc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT).Count > 0)
            {
                err = doc.GetElementsByTagName(ERROR_MSG_XML_ELEMENT)[0].InnerText;
            }
            else
            {
                LicType licType = LicUtil.GetLicType(doc);
                DateTime expiryDate = new DateTime(long.Parse(doc.GetElementsByTagName(EXPIRY_DATE_XML_ELEMENT)[0].InnerText));
                if (licType != LicType.Customer)
                {
                    DateTime? dtDate = LicUtil.GetDate(location);
                    // GetDate never returns a day before today, so setting the clock back cannot
                    // move this comparison earlier. For example, with the expiry at the start of
                    // day D, a stored date of D+2 gives TotalDays of 2 and an expired license,
                    // while a stored date of D gives 0 and passes.
                    if (!dtDate.HasValue || dtDate.Value.Subtract(expiryDate).TotalDays > 0)
                    {
                        err = LicUtil.LICENSE_EXPIRED_MSG;
                    }
                }

                if (err == null)
                {
                    // Atlas build date is after the expiry of the maintenance agreement
                    if (AtlasVersion.BUILD_DATE.Subtract(expiryDate).TotalDays > 0)
                    {
                        err = ErrorMsgMaintenanceLapsed();
                    }
                }
            }

            return err;
        }

        /// <summary>
        /// The licensing server's address as written, unless the setting ATLAS_LICENSING_SERVER (an
        /// environment variable such as http://127.0.0.1:18731/) points the client at another host;
        /// the path (/1, /2) is kept.
        /// </summary>
        private static Uri LicensingUri(string address)
        {
            var uri = new Uri(address);
            var setting = Environment.GetEnvironmentVariable("ATLAS_LICENSING_SERVER");
            // TrimStart turns the path into a relative one, so it is resolved against the setting.
            // With a setting whose path is /base/, the path /2 becomes /base/2; without the
            // trailing slash, base is replaced and the result is /2.
            return string.IsNullOrEmpty(setting) ? uri : new Uri(new Uri(setting), uri.AbsolutePath.TrimStart('/'));
        }

        /// <summary>
        /// Sets the binding's security and returns the endpoint for three cases. With security on,
        /// for either certificate choice, it uses HTTPS on port 443, path /1, with transport
        /// security. With security off and no client certificate, it uses plain HTTP on port 80,
        /// path /1. With security off and a client certificate, it uses plain HTTP, path /2, with
        /// certificate message credentials. The three branches cover every pair of flags, so the
        /// result is never null.
        /// </summary>
        public static EndpointAddress ResolveAddressAndSetBinding(WSHttpBinding binding, bool clientSideAuthentication, bool disableSecurity)
        {
            EndpointAddress endpointAddress = null;

            // This condition reduces to !disableSecurity.
            if ((!clientSideAuthentication &&
                 !disableSecurity) || (clientSideAuthentication && !disableSecurity))
            {
                endpointAddress =
                    new EndpointAddress(
                        LicensingUri("https://A62Licensing.vendor.example:443/1"),
                        EndpointIdentity.CreateDnsIdentity("vendor.example"));
                binding.Security.Mode = SecurityMode.Transport;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            }
            else if (!clientSideAuthentication & disableSecurity)
            {
                endpointAddress =
                    new EndpointAddress(
                        LicensingUri("http://A62Licensing.vendor.example:80/1"),
                        EndpointIdentity.CreateDnsIdentity("vendor.example"));
                binding.Security.Mode = SecurityMode.None;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            }
            else if (clientSideAuthentication && disableSecurity)
            {
                endpointAddress =
                    new EndpointAddress(
                        LicensingUri("http://A62Licensing.vendor.example:80/2"),
                        EndpointIdentity.CreateDnsIdentity("vendor.example"));
                binding.Security.Mode = SecurityMode.None;
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            }
            return endpointAddress;
        }

        /// <summary>
        /// This function is for the management service for now
        /// </summary>
        public static XElement GetRelatedLicenses(string licenseFileName, string proxyUserName, string proxyDomain, string proxyPassword,
            bool enableClientSideAuthentication, bool disableSecurity)
        {
            // Works from the service's own license file, JetUpLoaderManagementService.atlaslic in
            // the Common location; the null domain keeps the name bare. It throws when the file is
            // missing or fails verification and when the service call fails, and a null reply
            // leaves the result null.
            XElement element = null;
            WSHttpBinding wsHttpBinding = new WSHttpBinding();

            EndpointAddress endpointAddress = ResolveAddressAndSetBinding(wsHttpBinding, enableClientSideAuthentication, disableSecurity);
            LicensingClient proxy = new LicensingClient(wsHttpBinding, endpointAddress);
            try
            {
                if (enableClientSideAuthentication)
                {
                    proxy.ClientCredentials.ClientCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindBySubjectName, "www.vendor_licensing.example");
                }
                else
                {
                    proxy.ClientCredentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.ChainTrust;
                    proxy.ClientCredentials.Windows.ClientCredential = new NetworkCredential(proxyUserName, proxyPassword, proxyDomain);
                }

                XmlDocument licenseDoc = GetLicenseFile("JetUpLoaderManagementService", null, AtlasFile.AtlasIOLocation.Common);
                if (licenseDoc != null)
                {
                    if (VerifyXmlDocument(GetPublicKey(), licenseDoc))
                    {
                        try
                        {
                            // Service errors are logged and rethrown wrapped, with the original
                            // exception as the inner one.
                            XElement data = proxy.GetRelatedLicenses(licenseDoc[LICENSE_XML_ELEMENT]);

                            if (data != null)
                            {
                                element = data;
                            }
                        }
                        catch (Exception ex)
                        {
                            AtlasEventLog.Exception(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);
                            throw new Exception("Failed to retrieve licenses. Please refer to the event logs for more details.", ex);
                        }
                        
                    }
                    else
                    {
                        throw new Exception(LicUtil.CORRUPTED_LICENSE_MSG); 
                    }
                }
                else
                {
                    throw new Exception("Please activate your Management service.");
                }
            }
            finally
            {
                CloseProxy(proxy);
            }


            return element;
        }

        /// <summary>
        /// Abort is used for a channel that is closing, closed or faulted, because Close throws on
        /// a faulted channel. If Close itself fails in any way, Abort releases the channel instead,
        /// so failures from Close are not passed on.
        /// </summary>
        private static void CloseProxy(ICommunicationObject proxy)
        {
            if (proxy != null)
            {
                try
                {
                    if (proxy.State == CommunicationState.Closing || proxy.State == CommunicationState.Closed ||
                        proxy.State == CommunicationState.Faulted)
                    {
                        proxy.Abort();
                    }
                    else
                    {
                        proxy.Close();
                    }
                }
                catch (CommunicationException)
                {
                    proxy.Abort();
                }
                catch (TimeoutException)
                {
                    proxy.Abort();
                }
                catch (Exception)
                {
                    proxy.Abort();
                }
            }
        }

        /// <summary>
        /// Generate the service config string to be stored alongside the license file.
        /// </summary>
        /// <param name="service">Service to translate to the configuration string</param>
        public static string GenerateServiceConfigStr(Service service)
        {
            // Only the AX group with the Ax7 platform and the OData group produce text. Every
            // other platform, including other AX members, returns an empty string.
            string strServiceConfig = "";

            switch (DataPlatforms.DataPlatformGroup(service.DataPlatform))
            {
                case DataPlatformGroup.AX:
                    switch (service.DataPlatform)
                    {
                        case DataPlatform.Ax7:
                            // On this path the service must be an ODataService, because the
                            // as-cast yields null for any other type and reading Url from null
                            // throws.
                            var serviceDyn365Fo = (service as ODataService);
                            strServiceConfig = string.Format("Url: {0}, ClientId: {1}, Authority: {2}, Resources: {3}",
                                               serviceDyn365Fo.Url,
                                               serviceDyn365Fo.ClientId,
                                               serviceDyn365Fo.Authority,
                                               serviceDyn365Fo.Resource);
                            break;
                    }
                    break;

                case DataPlatformGroup.OData:
                    var serviceOData = (service as ODataService);
                    strServiceConfig = string.Format("Url: {0}, ClientId: {1}, Authority: {2}, Resources: {3}",
                                serviceOData.Url,
                                serviceOData.ClientId,
                                serviceOData.Authority,
                                serviceOData.Resource);
                    break;
            }

            // due to SQLite varchar limit reason
            if (strServiceConfig.Length > 200)
            {
                // For example, a 230-character string is cut to its first 200 characters, while
                // shorter strings are returned as built.
                return strServiceConfig.Substring(0, 200);
            }
            return strServiceConfig;
        }
    }
}
