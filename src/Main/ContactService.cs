/*
 * Looks up a contact by email address and inserts new contacts, passing each call straight to the
 * server's contact database through ServerProvider.
 */
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Client;

namespace PELDEBEX.Client.Import.Main
{
    public class ContactService : IContactService
    {
        public ContactLong LoadByEmailAddress(string emailAddress)
        {
            return ServerProvider.Server.ContactDB.LoadContactByEmailAddress(emailAddress);
        }

        public ContactLong Save(ContactLong contactLong)
        {
            return ServerProvider.Server.ContactDB.Insert(contactLong);
        }
    }
}
