using System;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.Common.LicensingUtilities
{
    /// <summary>
    /// Builds machine and user identifiers for licensing from WMI hardware data, Windows identity
    /// and directory lookups.
    /// </summary>
    public static class MachineInfo
    {        
        public const string DEFAULT_DRIVE = "C";
        /// <summary>
        /// Used in place of a base board serial that WMI reports as null, so the hash input never
        /// contains an empty slot for it.
        /// </summary>
        const string DEFAULT_NULL_SERIAL = "F46A2CED8472";
        /// <summary>
        /// Cached together with _hashCode so GenerateHash() recomputes only when the Windows user
        /// name changes.
        /// </summary>
        static string _userName = string.Empty;
        static string _hashCode = string.Empty;

        /// <summary>
        /// Returns the volume serial of the given drive letter, defaulting to C, and falls back to
        /// the Windows directory drive when the drive cannot be read or has no serial.
        /// </summary>
        private static string GetVolumeSerial(string strDriveLetter)
        {
            if (string.IsNullOrEmpty(strDriveLetter)) strDriveLetter = DEFAULT_DRIVE;

            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strDriveLetter + ":\"");
            try
            {
                // Get() throws ManagementException when the drive does not exist, which triggers
                // the fallback to the Windows drive.
                disk.Get();
            }
            catch (ManagementException)
            {
                disk = GetWinDirDisk();
            }

            // Some drives, such as empty removable media, exist but report no serial; the fallback
            // keeps ToString() below from failing on null.
            if (disk["VolumeSerialNumber"] == null)
            {
                disk = GetWinDirDisk();
            }

            return disk["VolumeSerialNumber"].ToString();
        }

        /// <summary>
        /// Get Windows Directory and return as a ManagementObject
        /// </summary>
        private static ManagementObject GetWinDirDisk()
        {
            ManagementObject disk;
            string strWinDir = Environment.GetEnvironmentVariable("WINDIR");
            if (!string.IsNullOrEmpty(strWinDir))
            {
                // Takes only the first character of WINDIR as the drive letter, for example "C"
                // from a path under C:\.
                disk = new ManagementObject("win32_logicaldisk.deviceid=\"" + strWinDir.Substring(0, 1) + ":\"");
                disk.Get();
            }
            else
            {
                // With no WINDIR there is no fallback drive left, so the caller's hash generation
                // fails here.
                throw new Exception("Windows directory environment variable not found.");
            }

            return disk;
        }

        private static string GetBaseBoardSerialNum()
        {
            string strMb = string.Empty;
            ManagementClass mc = new ManagementClass("Win32_BaseBoard");

            foreach (ManagementObject mo in mc.GetInstances())
            {
                // Only the first instance with a result is kept; later boards are enumerated but
                // ignored.
                if (strMb == string.Empty)
                {
                    object objSerialNum = mo.Properties["SerialNumber"].Value;
                    strMb = objSerialNum != null ? objSerialNum.ToString() : DEFAULT_NULL_SERIAL;
                }
            }

            return strMb;
        }

        private static string GetCPUId()
        {
            string cpuInfo = string.Empty;

            ManagementClass mc = new ManagementClass("Win32_Processor");

            foreach (ManagementObject mo in mc.GetInstances())
            {
                // Keeps the first processor that reports an id; multi-socket machines therefore
                // hash only one CPU, and a machine with no id yields an empty string.
                if (cpuInfo == string.Empty)
                {
                    object cpuId = mo.Properties["ProcessorId"].Value;
                    if (cpuId != null) cpuInfo = cpuId.ToString();
                }
            }

            return cpuInfo;
        }

        /// <summary>
        /// This function returns only the logged in user name from the environment
        /// </summary>
        public static string GetUserName()
        {
            return Environment.UserName;
        }
        
        /// <summary>
        /// This function returns the logged in username and domain name (if exists) in the format username@domain
        /// Used in a) Internal Auth, b) Msg Logging
        /// </summary>
        /// <param name="channelSecurityMode">Used to determine if the user account is electronic (username or emailaddr)</param>
        public static string GetAdUserNameWithDomain(ChannelSecurityMode channelSecurityMode)
        {
            string strUsername = string.Empty;
            if (channelSecurityMode == ChannelSecurityMode.ActiveDirectory)
                strUsername = string.Format("{0}@{1}", GetUserName(), GetDomainName(channelSecurityMode));
            else
                strUsername = GetUserName();

            return strUsername;
        }

        /// <summary>
        /// Get either ado or MS online user account. If the machine is domain joined, get AD User account
        /// If not, check Microsoft account.
        /// </summary>
        /// <returns>Returns either AD User or ms online user account</returns>
        public static string GetMachineUserName()
        {
            string strAccount;
        
            if (string.IsNullOrEmpty(strAccount = GetAzureAduserAccount()))
            {
                if (string.IsNullOrEmpty(strAccount = GetMsOnlineAccount()))
                    strAccount = Environment.UserName;
            }

            return strAccount;
        }

        /// <summary>
        /// Reads the signed-in Azure AD user name from the 64-bit registry view; returns empty when
        /// the cache key is absent or any error occurs, which is logged.
        /// </summary>
        private static string GetAzureAduserAccount()
        {
            string strAccount = string.Empty;

            try
            {
                SecurityIdentifier usdid = WindowsIdentity.GetCurrent().User;
                using (var Key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var subkey = Key.OpenSubKey($@"SOFTWARE\Microsoft\IdentityStore\Cache\{usdid.Value}\IdentityCache\{usdid.Value}"))
                {
                    if (subkey != null)
                        strAccount = (string)subkey.GetValue("UserName");
                }
            }
            catch(Exception e)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, e, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);
            }
            return strAccount;
        }

        private static string GetMsOnlineAccount()
        {
            string strAccount = string.Empty;
            
            try
            {
                // Group SIDs are translated to account names; a group prefixed MicrosoftAccount\
                // carries the online account, and the prefix is stripped below.
                strAccount = (from g in WindowsIdentity.GetCurrent()?.Groups
                              let groupName = new SecurityIdentifier(g.Value).Translate(typeof(NTAccount)).Value
                              where groupName.StartsWith(@"MicrosoftAccount\", StringComparison.InvariantCulture)
                              select groupName).FirstOrDefault();

                //get Microsoft Account
                if (!string.IsNullOrEmpty(strAccount))
                    strAccount = strAccount.Substring(@"MicrosoftAccount\".Length);
                else
                    strAccount = string.Empty;
            }
            catch (Exception e)
            {
                AtlasEventLog.Exception(MethodBase.GetCurrentMethod().Name, e, AtlasEventLog.EventSource.JetUploader, AtlasEventLog.EventType.Error);
            }

            return strAccount;            
        }

        /// <summary>
        /// Returns an empty string for any mode other than ActiveDirectory; in that mode an unreachable
        /// domain throws to the caller.
        /// </summary>
        public static string GetDomainName(ChannelSecurityMode channelSecurityMode)
        {
            string strDomainName = string.Empty;
            if (channelSecurityMode == ChannelSecurityMode.ActiveDirectory)
                strDomainName = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Environment.UserDomainName)).Name;
            return strDomainName;
        }

        /// <summary>
        /// This function return if the machine is domain joined and if the machine is connected to domain.
        /// When the machine is remote, This function returns false.
        /// GetComputerDomain returns current domain context of the caller, giving preference to the most secure source.
        /// </summary>
        public static bool IsDomainComputer()
        {
            bool retval = false;
            try
            {
                // Domain.GetComputerDomain throws rather than returning null when the machine is
                // off the domain, so the catch below decides the false case.
                if (Domain.GetComputerDomain() != null)
                {
                    retval = true;
                }
            }
            catch (Exception)
            {
                //This exception means that the computer is not connected to the domain or currently remote.
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Hash of volume serial, base board serial, CPU id and user name, comma separated; cached
        /// per user because the WMI queries are slow.
        /// </summary>
        public static string GenerateHash()
        {
            string userName = GetUserName();
            if (string.IsNullOrEmpty(_hashCode) || !userName.Equals(_userName))
            {
                string strInfo = GetVolumeSerial(null) + "," + GetBaseBoardSerialNum() + "," + GetCPUId() + "," + userName;

                _userName = userName;
                _hashCode = GenerateHash(strInfo);
            }

            return _hashCode;
        }

        public static string GenerateLicensingServerHash(string userName)
        {
            // Upper-cased so the same user and machine give one hash regardless of casing; there
            // is no separator between the three parts.
            return GenerateHash((userName + Environment.MachineName + Environment.UserDomainName).ToUpperInvariant());
        }

        public static string GenerateMachineOnlyHash()
        {
            return GenerateHash(Environment.MachineName + Environment.UserDomainName);
        }

        /// <summary>
        /// Base64 of a 16-byte MD5 digest, always 24 characters, for example
        /// "1B2M2Y8AsgTpgAmY7PhCfg==" for an empty string.
        /// </summary>
        public static string GenerateHash(string str)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(str)));
        }
    }
}
