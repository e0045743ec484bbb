/*
 * Imported phone number with a label and separate parts; ToString prefers the Full text and
 * otherwise joins the parts.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
    public class PhoneNumber : BaseImportedProperty
    {
        public PhoneNumber()
        {

        }

        public String Label { get; set; }
        public String CountryCode { get; set; }
        public String AreaCode { get; set; }
        public String Phone { get; set; }
        public String Extension { get; set; }

        /// <summary>
        /// Without Full text, country 1, area 555, phone 1234567 and extension 22 give
        /// "1(555)1234567 ext. 22".
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(Full))
                return Full;

            return CountryCode + "(" + AreaCode + ")" + Phone + " ext. " + Extension;
        }

    }
}
