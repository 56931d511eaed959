/*
 * Describes a user as a data contract and builds the current user according to the channel
 * security mode.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.LicensingUtilities;
using RalsaZo.Atlas.Common.PCL;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class User
    {
        /// <summary>
        /// Evaluated once for the class and reused for every user built outside Active Directory
        /// mode.
        /// </summary>
        private static string MachineUserName { get; } = MachineInfo.GetMachineUserName();

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string DomainName { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember] 
        public string FirstName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        /// <summary>
        /// Not a data member, so it is recomputed on the receiving side: UserName "svc" with
        /// DomainName "CORP" gives "svc@CORP", and an empty domain gives just "svc".
        /// </summary>
        public string UserNameWithDomain => !string.IsNullOrEmpty(DomainName) ? UserName + "@" + DomainName : UserName;
                
        public override string ToString()
        {
            return UserNameWithDomain;
        }

        public static User GetCurrentUser(ChannelSecurityMode applicationConfigSecurityMode)
        {
            if (!applicationConfigSecurityMode.Equals(ChannelSecurityMode.ActiveDirectory))
            {
                return new User
                {
                    UserName = MachineUserName
                };
            }
            // USERDNSDOMAIN may be unset, in which case DomainName is null and UserNameWithDomain
            // falls back to the bare user name.
            return new User
            {
                UserName = System.Environment.UserName,
                DomainName = System.Environment.GetEnvironmentVariable("USERDNSDOMAIN")
            };
        }
    }
}
