/*
 * Imported postal address with a label and street, city, province, postal code and country parts;
 * ToString prefers the Full text.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
    public class PostAddress : BaseImportedProperty
    {
        public PostAddress()
        {

        }

        public String Label { get; set; }
        public String Street1 { get; set; }
        public String Street2 { get; set; }
        public String City { get; set; }
        public String Province { get; set; }
        public String PostalCode { get; set; }
        public String Country { get; set; }

        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Full))
                return Full;           

            // Joins the parts with single spaces from street to country. A null part formats as
            // empty and leaves a doubled space, e.g. a missing Street2 gives "1 Main St
            // Springfield ...".
            String addressString = string.Format("{0} {1} {2} {3} {4} {5}",
                this.Street1, this.Street2,
                this.City, this.Province, this.PostalCode,this.Country);

            return addressString;

        }
    }
}
