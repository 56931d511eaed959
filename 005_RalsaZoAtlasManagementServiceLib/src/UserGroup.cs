/*
 * Named group of users with per-application permission flags, identified by a Guid.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RalsaZo.Atlas.ManagementServiceLibrary.Shared
{
    [DataContract(Namespace = "http://www.vendor.example/JetUploader10")]
    public class UserGroup
    {
        public UserGroup(Guid id = default(Guid))
        {
            // An empty or omitted id is replaced by a new Guid, so every group built in code gets
            // a non-empty Id.
            if (id == Guid.Empty)
            {
                id = Guid.NewGuid();
            }

            Id = id;
        }

        [DataMember]
        public Guid Id { get; private set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// These true defaults apply only when the constructor runs; data contract deserialization
        /// skips it, so a member missing from the message arrives as false.
        /// </summary>
        [DataMember]
        public bool Upload { get; set; } = true;

        [DataMember]
        public bool Excel { get; set; } = true;

        [DataMember]
        public bool Word { get; set; } = true;

        [DataMember]
        public bool PowerPoint { get; set; } = true;

        [DataMember]
        public bool Outlook { get; set; } = true;

        [DataMember]
        public List<User> Users { get; set; }
    }
}
