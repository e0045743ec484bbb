/*
 * Imported category value that adds nothing to the inherited Full text.
 */
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Import.Main
{
    public class Category : BaseImportedProperty
    {
        public Category()
        {
        }       
    }
}
