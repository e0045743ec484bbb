/*
 * Contract for looking up a ContactLong by email address and for saving one, which returns a
 * ContactLong.
 */
namespace PELDEBEX.Client.Import.Main
{
    public interface IContactService
    {
        PELDEBEX.ServerCluster.Client.ContactLong LoadByEmailAddress(string emailAddress);
        PELDEBEX.ServerCluster.Client.ContactLong Save(PELDEBEX.ServerCluster.Client.ContactLong contactLong);
    }
}
