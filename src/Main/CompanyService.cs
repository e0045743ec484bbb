/*
 * Looks up a company by name and inserts new companies, passing each call straight to the server's
 * company database through ServerProvider.
 */
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Client;

namespace PELDEBEX.Client.Import.Main
{
    public class CompanyService : ICompanyService
    {
        public CompanyLong LoadByName(string companyName)
        {
            return ServerProvider.Server.CompanyDB.LoadCompanyByName(companyName);
        }

        public CompanyLong Save(CompanyLong companyLong)
        {
            return ServerProvider.Server.CompanyDB.Insert(companyLong);
        }
    }
}
