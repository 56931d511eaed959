/*
 * Holds three raw label settings (connection, label and language) plus their resolved values, all
 * serialized under member names without the leading underscore. Every getter turns a null field
 * into an empty string and stores it, so callers never see null. Raw values beginning with "="
 * count as references, and a caller resolves them through Resolve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.PCL.PresentationLayer.Query
{
 
    [DataContract(Namespace = "http://www.uploader.example/JetUploader10")]
    public class LabelPresentation : IPresentation
    {
        [DataMember(Name = "Connection")]
        private string _connection;

        [DataMember(Name = "Label")]
        private string _label;

        [DataMember(Name = "Language")]
        private string _language;

        [DataMember(Name = "ConnectionValue")]
        private string _connectionValue;

        [DataMember(Name = "LabelValue")]
        private string _labelValue;

        [DataMember(Name = "LanguageValue")]
        private string _languageValue;

        public string ConnectionValue
        {
            get { return _connectionValue ?? (_connectionValue = string.Empty); }
            set { _connectionValue = value; }
        }

        public string LabelValue
        {
            get { return _labelValue ?? (_labelValue = string.Empty); }
            set { _labelValue = value; }
        }

        public string LanguageValue
        {
            get { return _languageValue ?? (_languageValue = string.Empty); }
            set { _languageValue = value; }
        }

        public string Connection
        {
            get { return _connection ?? (_connection = string.Empty); }
            set { _connection = value; }
        }

        public string Label
        {
            get { return _label ?? (_label = string.Empty); }
            set { _label = value; }
        }

        public string Language
        {
            get { return _language ?? (_language = string.Empty); }
            set { _language = value; }
        }

        /// <summary>
        /// Overwrites all three resolved values with whatever the callback returns for the raw
        /// ones, including raw values that are not references.
        /// </summary>
        public void Resolve(Func<string, string> resolve)
        {
            ConnectionValue = resolve(Connection);
            LabelValue = resolve(Label);
            LanguageValue = resolve(Language);
        }


        public IEnumerable<string> GetReferences()
        {
            // Keeps the order Connection, Label, Language. For example, "=A1", "Sales" and ""
            // yield only "=A1".
            return new[] { Connection, Label, Language }.Where(item => !string.IsNullOrWhiteSpace(item) && item.StartsWith("="));
        }

        public static bool CanReplaceConnection(string connection)
        {
            // False for a reference starting with "=", and false for a connection that the
            // Constants check classes as a local label connection.
            return !connection.StartsWith("=") && !Constants.Connections.IsLocalLabelConnection(connection);
        }
    }
}
