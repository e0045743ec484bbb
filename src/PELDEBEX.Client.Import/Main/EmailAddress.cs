/*
 * Imported email address: the inherited Full text plus a Label.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
    public class EmailAddress : BaseImportedProperty
    {
        public String Label { get; set; }

        public EmailAddress()
        {

        }
    }
}
