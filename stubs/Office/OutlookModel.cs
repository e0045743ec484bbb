// Stand-in for the Outlook agent's model (PELDEBEX.Client.Outlook, .Model; the agent is absent): folders, entry
// headers, contacts and tasks as the agent hands them out. Contact and task members carry Outlook's field names,
// which the module's Outlook field list (OutlookConfiguration) names; they are data members so that they survive
// the module's JSON round trip into its reader classes.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PELDEBEX.Client.Outlook
{
    public enum OutlookType
    {
        Contact,
        Task
    }
}

namespace PELDEBEX.Client.Outlook.Model
{
    public class OutlookFolderId
    {
        public string StoreId { get; set; }

        public string FolderId { get; set; }

        public override string ToString()
        {
            return StoreId + "/" + FolderId;
        }
    }

    public class OutlookFolder
    {
        public OutlookFolderId Id { get; set; }

        // A top-level folder's parent is the store root (empty folder id).
        public OutlookFolderId ParentId { get; set; }

        public string Name { get; set; }

        public OutlookType OutlookType { get; set; }
    }

    public class OutlookEntryId
    {
        public string StoreId { get; set; }

        public string EntryId { get; set; }
    }

    public class OutlookEntryHeader
    {
        public OutlookEntryId Id { get; set; }
    }

    public class OutlookProfiles
    {
        public string DefaultProfile { get; set; }
    }

    [DataContract]
    public class OutlookEntry
    {
        [DataMember]
        public string EntryId { get; set; }

        [DataMember]
        public DateTime? LastModificationTime { get; set; }
    }

    [DataContract]
    public class OutlookContact : OutlookEntry
    {
        [DataMember] public string Title { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string MiddleName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string Suffix { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public string Department { get; set; }
        [DataMember] public string JobTitle { get; set; }
        [DataMember] public DateTime? Birthday { get; set; }
        [DataMember] public string WebPage { get; set; }
        [DataMember] public string Body { get; set; }
        [DataMember] public List<string> CategoryNames { get; set; } = new List<string>();
        [DataMember] public List<OutlookEmailAddress> EmailAddresses { get; set; } = new List<OutlookEmailAddress>();
        [DataMember] public List<OutlookPhoneNumber> PhoneNumbers { get; set; } = new List<OutlookPhoneNumber>();
        [DataMember] public List<OutlookAddress> Addresses { get; set; } = new List<OutlookAddress>();
    }

    [DataContract]
    public class OutlookEmailAddress
    {
        [DataMember] public string EmailAddr { get; set; }
    }

    // Label is Outlook's kind of number: OlBusiness, OlBusiness2, OlBusinessFax, OlHome, OlHome2, OlHomeFax,
    // OlMobile, OlOtherTelephone.
    [DataContract]
    public class OutlookPhoneNumber
    {
        [DataMember] public string Label { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
    }

    // Label is Outlook's kind of address: OlHome, OlBusiness, OlOther, OlPostalAddress.
    [DataContract]
    public class OutlookAddress
    {
        [DataMember] public string Label { get; set; }
        [DataMember] public string Street1 { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string Zip { get; set; }
        [DataMember] public string Region { get; set; }
        [DataMember] public string Country { get; set; }
    }

    public enum OutlookTaskStatus
    {
        NotStarted,
        InProgress,
        Complete,
        Waiting,
        Deferred
    }

    // Dates come from the agent in UTC; Priority is -1 low, 0 normal, 1 high.
    [DataContract]
    public class OutlookTask : OutlookEntry
    {
        [DataMember] public string Subject { get; set; }
        [DataMember] public string Body { get; set; }
        [DataMember] public DateTime? StartDate { get; set; }
        [DataMember] public DateTime? DueDate { get; set; }
        [DataMember] public OutlookTaskStatus Status { get; set; }
        [DataMember] public int Priority { get; set; }
        [DataMember] public int PercentComplete { get; set; }
    }
}
