/*
 * Stores email server settings and a cached address book as XML files in an "Email" folder,
 * through the single shared Instance. Each save first serializes into a temporary .xml file and
 * then copies it over the target, so a serialization error leaves the old file in place. Loads
 * fall back rather than throw: missing or unreadable settings yield defaults, and a missing or
 * unreadable address book yields null with the error logged. The data contract types at the end
 * describe the cached address book as accounts, their address lists and the entries in each list.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using RalsaZo.Atlas.Common.PCL.Serialization;

namespace RalsaZo.Atlas.Common.Email
{
    public class AtlasEmailServerIO : IAtlasEmailServerIO
    {
        /// <summary>
        /// Created once when the type initializes; callers share this one object, which has no
        /// fields of its own.
        /// </summary>
        public static IAtlasEmailServerIO Instance { get; } = new AtlasEmailServerIO();

        #region Private methods

        /// <summary>
        /// Creates the folder on demand, so every path helper below can be used before anything has
        /// been saved.
        /// </summary>
        private static DirectoryInfo GetEmailServerDirectory()
        {
            var directory = AtlasFile.GetDirectory("Email");
            if (!directory.Exists)
            {
                directory.Create();
            }

            return directory;
        }

        /// <summary>
        /// Temp files go in AtlasFile's temp directory, created if absent; disposing the collection
        /// deletes the files it holds.
        /// </summary>
        private static TempFileCollection GetTempFileCollection()
        {
            var directoryPath = AtlasFile.GetTempDirectory();
            var directoryInfo = directoryPath;
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            var fileCollection = new TempFileCollection(directoryPath.FullName);
            return fileCollection;
        }

        /// <summary>
        /// Fixed path settings.xml in the Email folder; calling this also creates that folder if
        /// needed.
        /// </summary>
        private static FileInfo GetSettingsFile()
        {
            return new FileInfo(Path.Combine(GetEmailServerDirectory().FullName, "settings.xml"));
        }

        private static AtlasDataContractSerializer Serializer => AtlasSerializer.Xml;

        /// <summary>
        /// The defaults have SMTP off, placeholder server and sender values, no port and SSL on.
        /// They are returned, not written to disk.
        /// </summary>
        private static AtlasEmailServerSettings CreateDefaultSettings()
        {
            var smtp = new SmtpEmailSettings
            {
                Server = "smtp.example.com",
                Sender = "sender@example.com",
                Port = null,
                Username = "sender@example.com",
                Password = string.Empty,
                UseSsl = true
            };

            return new AtlasEmailServerSettings
            {
                UseSmtp = false,
                IsCacheAddressBook = true,
                Smtp = smtp
            };
        }

        private static FileInfo GetAddressBookCacheFile()
        {
            return new FileInfo(Path.Combine(GetEmailServerDirectory().FullName, "addressbook.xml"));
        }

        #endregion

        #region IAtlasEmailServerIO implementation

        public void SaveSettings(AtlasEmailServerSettings settings)
        {
            // A null settings object is ignored without an error, and the file is left unchanged.
            if (settings == null)
            {
                return;
            }

            var settingsFile = GetSettingsFile();
            using (var temp = GetTempFileCollection())
            {
                // AddExtension returns a new path in the temp directory and registers it for
                // deletion when the collection is disposed.
                var tempFileName = temp.AddExtension(".xml");
                using (var stream = File.OpenWrite(tempFileName))
                {
                    Serializer.WriteObject(stream, settings);
                }

                // Overwrites any existing settings.xml; if the write above threw, this copy never
                // runs.
                File.Copy(tempFileName, settingsFile.FullName, true);
            }
        }

        public AtlasEmailServerSettings LoadSettings()
        {
            AtlasEmailServerSettings settings;
            var settingsFile = GetSettingsFile();
            // A missing file and a file that fails to load both end in default settings; only the
            // second case is logged.
            if (!settingsFile.Exists)
            {
                settings = CreateDefaultSettings();
            }
            else
            {
                try
                {
                    using (var stream = settingsFile.OpenRead())
                    {
                        settings = Serializer.ReadObject<AtlasEmailServerSettings>(stream);
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write(
                        $"\r\nFailed to load email server settings.\r\nFile: {settingsFile.FullName}\r\nReason: {ex.Message}\r\nCreating new settings file."
                            .Trim(),
                        ex, AtlasEventLog.EventType.Error);
                    settings = CreateDefaultSettings();
                }
            }

            return settings;
        }

        public void SaveAddressBookCache(EmailAddressBook addressBook)
        {
            // Unlike LoadSettings, failures here are not swallowed: any exception is rethrown with
            // its message added and the original as the inner exception.
            try
                {
                    using (var temp = GetTempFileCollection())
                    {
                        var tempFileName = temp.AddExtension(".xml");
                        using (var stream = File.OpenWrite(tempFileName))
                        {
                            Serializer.WriteObject(stream, addressBook);
                        }

                        var cacheFile = GetAddressBookCacheFile();
                        File.Copy(tempFileName, cacheFile.FullName, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception($"Failed to save address book cache.\nReason: {ex.Message}", ex);
                }
        }

        public bool AddressBookCacheExists()
        {
            // Checks only that the file exists; it may still fail to deserialize in
            // LoadAddressBookCache.
            return GetAddressBookCacheFile().Exists;
        }

        /// <summary>
        /// Returns null when there is no cache file or it cannot be read. The inner catch logs
        /// deserialize errors, and the outer one logs anything else, such as path errors.
        /// </summary>
        public EmailAddressBook LoadAddressBookCache()
        {
            EmailAddressBook addressBook = null;
            try
                {
                    var cacheFile = GetAddressBookCacheFile();
                    if (cacheFile.Exists)
                    {
                        try
                        {
                            using (var stream = cacheFile.OpenRead())
                            {
                                // Uses the same XML serializer as the Serializer property,
                                // matching what SaveAddressBookCache writes.
                                addressBook = AtlasSerializer.Xml.ReadObject<EmailAddressBook>(stream);
                            }
                        }
                        catch (Exception ex)
                        {
                            AtlasEventLog.Write("Failed to deserialize address book cache.\n" + cacheFile.FullName, ex,
                                AtlasEventLog.EventType.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    AtlasEventLog.Write("Unexpected error when loading address book cache.", ex,
                        AtlasEventLog.EventType.Error);
                }

            return addressBook;
        }

        /// <summary>
        /// Deleting when no file exists does nothing.
        /// </summary>
        public void DeleteAddressBookCache()
        {
            var cacheFile = GetAddressBookCacheFile();
            if (cacheFile.Exists)
            {
                cacheFile.Delete();
            }
        }

        #endregion
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class EmailAddressBook
    {
        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public List<EmailAccount> Accounts { get; set; } = new List<EmailAccount>();
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class EmailAccount
    {
        [DataMember]
        public string DisplayName { get; set; }
        [DataMember]
        public string SectionId { get; set; }
        [DataMember]
        public List<EmailAddressList> AddressLists { get; set; } = new List<EmailAddressList>();
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class EmailAddressList
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string SectionId { get; set; }
        [DataMember]
        public List<EmailAddressEntry> Addresses { get; set; } = new List<EmailAddressEntry>();
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class EmailAddressEntry
    {
        /// <summary>
        /// The only constructor takes all four values, so the class has no parameterless
        /// constructor.
        /// </summary>
        public EmailAddressEntry(string name, string address, string alias, string city)
        {
            Name = name;
            Address = address;
            Alias = alias;
            City = city;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Alias { get; set; }

        [DataMember]
        public string City { get; set; }
    }
}
