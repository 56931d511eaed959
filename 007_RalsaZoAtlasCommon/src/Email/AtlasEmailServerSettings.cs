/*
 * Data contracts for the email feature: server settings with SMTP details, options for one
 * outgoing message with its attachments, and the result of a send. SendEmailOptions.CopyValues
 * copies one message into another field by field. It gives the target its own new Attachment
 * objects through Attachment.CopyValues, so later edits to one attachment list do not affect the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.Common.Email {
    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class AtlasEmailServerSettings {
        [DataMember]
        public bool UseSmtp { get; set; }

        /// <summary>
        /// New instances cache the address book unless told otherwise; UseSmtp starts false.
        /// </summary>
        [DataMember]
        public bool IsCacheAddressBook { get; set; } = true;

        /// <summary>
        /// Starts as an empty SmtpEmailSettings with all fields null or false.
        /// </summary>
        [DataMember]
        public SmtpEmailSettings Smtp { get; set; } = new SmtpEmailSettings();
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class SendEmailOptions {
        [DataMember]
        public string To { get; set; }

        [DataMember]
        public string Subject { get; set; }

        [DataMember]
        public bool IsBodyHtml { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public bool IsAttachDocument { get; set; }

        [DataMember]
        public List<Attachment> Attachments { get; set; } = new List<Attachment>();

        /// <summary>
        /// Replaces a null Attachments list with an empty one and returns it, so callers can add to
        /// the result directly.
        /// </summary>
        public List<Attachment> GetAttachments() {
            return Attachments ?? (Attachments = new List<Attachment>());
        }

        /// <summary>
        /// Both arguments are required; null for either throws ArgumentNullException before
        /// anything is copied.
        /// </summary>
        public static void CopyValues(SendEmailOptions source, SendEmailOptions target) {
            if (source == null) {
                throw new ArgumentNullException("source cannot be null.");
            }

            if (target == null) {
                throw new ArgumentNullException("target cannot be null.");
            }

            target.To = source.To;
            target.Subject = source.Subject;
            target.Body = source.Body;
            target.IsBodyHtml = source.IsBodyHtml;
            target.IsAttachDocument = source.IsAttachDocument;

            // The target's existing attachments are discarded first, e.g. a target with three
            // attachments, copied from a source with one, ends with one.
            var targetAttachments = target.GetAttachments();
            targetAttachments.Clear();
            foreach (var attachment in source.GetAttachments()) {
                var clonedAttachment = new Attachment();
                Attachment.CopyValues(attachment, clonedAttachment);
                targetAttachments.Add(clonedAttachment);
            }
        }
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class Attachment {
        [DataMember]
        public bool IsReference { get; set; }

        /// <summary>
        /// Holds the path to document to attach
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        public static void CopyValues(Attachment source, Attachment target) {
            if (source == null) {
                throw new ArgumentNullException("source cannot be null.");
            }

            if (target == null) {
                throw new ArgumentNullException("target cannot be null.");
            }

            target.IsReference = source.IsReference;
            target.Value = source.Value;
        }
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class SendEmailResult {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Message { get; set; }
    }

    [DataContract(Namespace = AtlasPackagingHelper.Namespace)]
    public class SmtpEmailSettings {
        [DataMember]
        public string Server { get; set; }

        [DataMember]
        public string Sender { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Nullable; the default settings leave it null rather than picking a port.
        /// </summary>
        [DataMember]
        public int? Port { get; set; }

        [DataMember]
        public bool UseSsl { get; set; }
    }
}
