// Stand-in for the host framework: contacts, and the information a device makes them from.
using UC.Common.Localization;

namespace UC.Common.Contacts
{
    public class ContactInfo
    {
        public ContactInfo()
        {
        }

        public ContactInfo(string tel, string displayName, InternalContactInfo internalInfo)
        {
            Tel = tel;
            DisplayName = displayName;
            InternalInfo = internalInfo;
        }

        public string Tel { get; set; }

        public string DisplayName { get; set; }

        public InternalContactInfo InternalInfo { get; set; }

        public class InternalContactInfo
        {
            public string Department { get; set; }

            public string Email { get; set; }
        }
    }

    public class Contact
    {
        public Contact(ContactInfo info)
        {
            Name = info.DisplayName;
            Tel = info.Tel;
        }

        public string Name { get; }

        public string Tel { get; }
    }

    public class ExternalContact : Contact
    {
        public ExternalContact(ContactInfo info)
            : base(info)
        {
            Number = AreaProvider.Default.CreateNumber(info.Tel, null);
        }

        public TelNumber Number { get; }
    }
}
