/*
 * Contract for looking up a CompanyLong by company name and for saving one, which returns a
 * CompanyLong.
 */
namespace PELDEBEX.Client.Import.Main
{
    public interface ICompanyService
    {
        PELDEBEX.ServerCluster.Client.CompanyLong LoadByName(string companyName);
        PELDEBEX.ServerCluster.Client.CompanyLong Save(PELDEBEX.ServerCluster.Client.CompanyLong companyLong);
    }
}
