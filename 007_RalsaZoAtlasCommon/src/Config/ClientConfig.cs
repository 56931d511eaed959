/*
 * Holds per-user client settings stored in the AppData location: remembered logon details for the
 * main connection and for each service, Office add-in switches, saved-query paths and a list of
 * cache services. Save rewrites the in-memory credentials only for the write: it blanks user names
 * that are not remembered, encrypts remembered passwords with DPAPI under the user key and the
 * fixed entropy, and lifts out token caches. A finally block then puts the original values back.
 * Load reverses the encryption and logs any password that fails to decrypt, then blanks it. The
 * two PopulateDefault methods copy top-level values into service credentials that lack them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.Config
{
    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class ClientConfig
    {
        /// <summary>
        /// Entropy passed to every DPAPI Encrypt and Decrypt call here and in CacheServiceEntry;
        /// changing it stops passwords stored earlier from decrypting with this code.
        /// </summary>
        internal const string CONST_FIXED_ENTROPY = "<DPAPI_ENTROPY_PLACEHOLDER>";

        #region Data members
        [DataMember]
        public bool RememberUserName { get; set; }

        [DataMember]
        public bool RememberPassword { get; set; }

        [DataMember]
        public bool AutoLogin { get; set; }

        [DataMember]
        public string MachineUserName { get; set; }

        [DataMember]
        public bool AddInOutlook { get; set; }

        [DataMember]
        public bool AddInPowerPoint { get; set; }

        [DataMember]
        public bool AddInWord { get; set; }

        [DataMember]
        public bool FunctionsExceptionLogging { get; set; }

        /// <summary>
        /// Last known user language. Should be an Excel standard "Language-Culture,Locale" format, 
        /// e.g. "en-us". Defauly to "en-us".
        /// </summary>
        private string _userLanguage = "en-us";
        [DataMember]
        public string UserLanguage
        {
            get
            {
                return _userLanguage;
            }

            set
            {
                _userLanguage = value;
            }
        }

        private ServicesLogonDetails _serviceLogonDetails;
        [DataMember]
        public ServicesLogonDetails ServiceLogonDetails
        {
            get
            {
                // Created on first read, so the getter never returns null and a fresh config
                // starts with an empty details object.
                if (_serviceLogonDetails == null)
                {
                    _serviceLogonDetails = new ServicesLogonDetails();
                }
                return _serviceLogonDetails;
            }

            set
            {
                _serviceLogonDetails = value;
            }
        }

        /// <summary>
        /// Path to user's private saved queries
        /// </summary>
        private string _privateSavedQueriesPath = AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData);
        [DataMember]
        public string PrivateSavedQueriesPath
        {
            get
            {
                return _privateSavedQueriesPath;
            }

            set
            {
                _privateSavedQueriesPath = value;
            }
        }

        [DataMember]
        public string SharedSavedQueriesPath { get; set; }
        #endregion

        public void Save()
        {
            // Clear passwords before serializing (to not serialize passwords)
            string bakUserName = ServiceLogonDetails.UserName;
            string bakPassword = ServiceLogonDetails.Password;
            Dictionary<Guid, string> dicBakPasswordByServiceId = new Dictionary<Guid, string>();
            Dictionary<Guid, byte[]> dicTokenCacheByServiceId = new Dictionary<Guid, byte[]>();

            // Only the values on this object change here; the originals were copied above so the
            // finally block can restore them after writing.
            ServiceLogonDetails.UserName = RememberUserName ? ServiceLogonDetails.UserName : string.Empty;
            if (!string.IsNullOrEmpty(ServiceLogonDetails.Password))
            {
                // Remembered passwords are written as DPAPI ciphertext under the current user's
                // key, and others are stored empty. An empty password is left as is.
                ServiceLogonDetails.Password = RememberPassword
                     ? DPAPI.Encrypt(DPAPI.KeyType.UserKey, ServiceLogonDetails.Password, CONST_FIXED_ENTROPY)
                     : string.Empty;
            }

            // Each service credential gets the same treatment, and its plain password is kept by
            // service id for the restore step.
            foreach (var pair in ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                dicBakPasswordByServiceId.Add(pair.ServiceId, pair.Password);
                pair.UserName = pair.RememberUserName ? pair.UserName : string.Empty;
                pair.Domain = pair.RememberUserName ? pair.Domain : string.Empty;
                if (!string.IsNullOrEmpty(pair.Password))
                {
                    pair.Password = pair.RememberPassword ? DPAPI.Encrypt(DPAPI.KeyType.UserKey, pair.Password, CONST_FIXED_ENTROPY) : string.Empty;
                }

                // Token caches are set to null for the write, and only the non-null ones are kept
                // for restoring.
                if (pair.TokenCache != null)
                {
                    dicTokenCacheByServiceId[pair.ServiceId] = pair.TokenCache;
                    pair.TokenCache = null;
                }
            }

            // The finally block runs whether or not the write throws, so afterwards the caller's
            // object holds plain passwords and token caches again.
            try
            {
                AtlasFile.Save(this, AtlasFile.AtlasIOLocation.AppData);
            }
            finally
            {
                // Restore passwords
                ServiceLogonDetails.Password = bakPassword;
                ServiceLogonDetails.UserName = bakUserName;
                foreach (var pair in ServiceLogonDetails.LogonCredentialsDictionary)
                {
                    pair.Value.Password = dicBakPasswordByServiceId[pair.Key];
                    if (dicTokenCacheByServiceId.ContainsKey(pair.Value.ServiceId))
                    {
                        pair.Value.TokenCache = dicTokenCacheByServiceId[pair.Value.ServiceId];
                    }
                }
            } 
        }

        public static ClientConfig Load()
        {
            ClientConfig cc = AtlasFile.Load<ClientConfig>(AtlasFile.AtlasIOLocation.AppData);

            // For backward compatiblity with previous version of this config which stores credentials at the top level
            if (cc.ServiceLogonDetails == null)
            {
                cc.ServiceLogonDetails = new ServicesLogonDetails();
            }

            // The entropy output from Decrypt is discarded; only the plain text is used.
            Func<string, string> decrypt = delegate (string cipherPasserword)
                {
                    string entropy;
                    return DPAPI.Decrypt(cipherPasserword, CONST_FIXED_ENTROPY, out entropy);
                };
            try
            {
                // If the top-level password fails to decrypt, it is blanked and the load goes on.
                if (!string.IsNullOrEmpty(cc.ServiceLogonDetails.Password))
                {
                    cc.ServiceLogonDetails.Password = decrypt(cc.ServiceLogonDetails.Password);
                }
            }
            catch (Exception ex)
            {
                AtlasEventLog.Write("Failed to decrypt password: " + ex.Message, ex, AtlasEventLog.EventType.Error);
                cc.ServiceLogonDetails.Password = string.Empty;
            }

            // Each service password is decrypted in its own try block, so one bad ciphertext does
            // not stop the others from loading.
            foreach (LogonCredential cred in cc.ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                try
                {
                    if (!string.IsNullOrEmpty(cred.Password))
                    {
                        cred.Password = decrypt(cred.Password);
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Failed to decrypt password: " + ex.Message, ex, AtlasEventLog.EventType.Error);
                    cc.ServiceLogonDetails.Password = string.Empty;
                    cred.Password = string.Empty;
                }
            }

            return cc;
        }

        /// <summary>
        /// Returns null when the details, the dictionary or the service id is missing; no
        /// credential is created.
        /// </summary>
        public LogonCredential FindLogonCredential(Guid serviceId)
        {
            LogonCredential cred = null;
            if (ServiceLogonDetails != null && ServiceLogonDetails.LogonCredentialsDictionary != null && ServiceLogonDetails.LogonCredentialsDictionary.ContainsKey(serviceId))
            {
                cred = ServiceLogonDetails.LogonCredentialsDictionary[serviceId];
            }

            return cred;
        }

        /// <summary>
        /// Fills a blank machine user name or domain on each service credential from the top-level
        /// details; values already set are kept.
        /// </summary>
        public void PopulateDefaultMachineCredential()
        {
            foreach (LogonCredential pair in ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                if (string.IsNullOrEmpty(pair.MachineUserDomainName))
                {
                    pair.MachineUserDomainName = ServiceLogonDetails.MachineUserDomainName;
                }

                if (string.IsNullOrEmpty(pair.MachineUserName))
                {
                    pair.MachineUserName = ServiceLogonDetails.MachineUserName;
                }
            }
        }

        /// <summary>
        /// Only credentials with RequireAuth set are touched. A blank user name, domain or password
        /// is copied from the top level, with the user name taken from UserNameWithoutDomain.
        /// </summary>
        public void PopulateDefaultLoginCredential()
        {
            foreach (LogonCredential pair in ServiceLogonDetails.LogonCredentialsDictionary.Values)
            {
                if (string.IsNullOrEmpty(pair.UserName) && pair.RequireAuth)
                {
                    pair.UserName = ServiceLogonDetails.UserNameWithoutDomain;
                }

                if (string.IsNullOrEmpty(pair.Domain) && pair.RequireAuth)
                {
                    pair.Domain = ServiceLogonDetails.Domain;
                }

                if (string.IsNullOrEmpty(pair.Password) && pair.RequireAuth)
                {
                    pair.Password = ServiceLogonDetails.Password;
                }
            }
        }

        /// <summary>
        /// Null is the default value before the first connection.
        /// True: Client service closes connection after each transaction
        /// False: Client service keeps connection alive after each transaction
        /// </summary>
        [DataMember]
        public bool? IsClientServiceSingleConcurrency { get; set; }

        /// <summary>
        /// Serialized through the private field, so the stored list may be null or empty; the
        /// property below hides that.
        /// </summary>
        [DataMember]
        private List<CacheServiceEntry> _cacheServices;
        public List<CacheServiceEntry> CacheServices
        {
            // Reading the property can change the list: a null list is replaced and an empty one
            // gets the default file cache entry, so callers always see at least one entry.
            get
            {
                if (_cacheServices == null)
                {
                    _cacheServices = new List<CacheServiceEntry>();
                }

                if (!_cacheServices.Any())
                {
                    var defaultCacheService = CreateDefaultFileCacheService();
                    _cacheServices.Add(defaultCacheService);
                }

                return _cacheServices;

            }

            set { _cacheServices = value; }
        }

        /// <summary>
        /// Defaults to true for new instances, unlike the other add-in flags.
        /// </summary>
        [DataMember]
        public bool AddInExcel { get; set; } = true;

        /// <summary>
        /// The default entry is named FileCache and lives in the CacheServices folder under
        /// AppData, as built by GetDatabaseFilePath.
        /// </summary>
        private static CacheServiceEntry CreateDefaultFileCacheService()
        {
            var fileName = GetDatabaseFilePath("FileCache");
            return new CacheServiceEntry
            {
                Name = "FileCache",
                Description = "Automatically generated file-based cache service",
                Path = fileName
            };
        }

        /// <summary>
        /// Strips any directory and extension from title before adding .db3, e.g. "FileCache" gives
        /// AppData\CacheServices\FileCache.db3 and "Reports.xlsx" gives
        /// AppData\CacheServices\Reports.db3. The folder is not created here.
        /// </summary>
        public static string GetDatabaseFilePath(string title)
        {
            var appDataPath = AtlasFile.GetPath(AtlasFile.AtlasIOLocation.AppData);
            title = Path.GetFileNameWithoutExtension(title);
            return Path.Combine(appDataPath, "CacheServices", title + ".db3");
        }
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class CacheServiceEntry
    {
        [DataMember]
        public string Name { get; set; } = string.Empty;

        [DataMember]
        public string Description { get; set; } = string.Empty;

        [DataMember]
        public string Path { get; set; } = string.Empty;

        /// <summary>
        /// Holds DPAPI ciphertext as produced by SetPassword, not the plain password; use
        /// GetPassword to read it.
        /// </summary>
        [DataMember]
        public string Password { get; set; } = string.Empty;

        /// <summary>
        /// A null or empty password is stored as an empty string; anything else is encrypted under
        /// the user key with the shared ClientConfig entropy.
        /// </summary>
        public void SetPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                Password = string.Empty;
                return;
            }

            Password = DPAPI.Encrypt(DPAPI.KeyType.UserKey, password, ClientConfig.CONST_FIXED_ENTROPY);
        }

        /// <summary>
        /// Reverses SetPassword; any exception from DPAPI.Decrypt reaches the caller because
        /// nothing here catches it.
        /// </summary>
        public string GetPassword()
        {
            if (string.IsNullOrEmpty(Password))
            {
                return string.Empty;
            }

            string entropy;
            return DPAPI.Decrypt(Password, ClientConfig.CONST_FIXED_ENTROPY, out entropy);
        }
    }
}
