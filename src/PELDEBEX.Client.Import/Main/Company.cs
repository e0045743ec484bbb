/*
 * Imported company record that holds the inherited Full text plus comment, email, web page and
 * social profile fields.
 */
using System;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Access.Cache.Shared;

namespace PELDEBEX.Client.Import.Main
{
    public class Company : BaseImportedProperty
    {
        public String Comment { get; set; }
        public String EmailAddress { get; set; }
        public String Facebook { get; set; }
        public String GooglePlus { get; set; }
        public String LinkedIn { get; set; }
        public String Twitter { get; set; }
        public String WebPage { get; set; }

        /// <summary>
        /// Email, web page and comment start empty, while the social profile fields stay null until
        /// they are assigned.
        /// </summary>
        public Company()
        {
            EmailAddress = String.Empty;
            WebPage = String.Empty;
            Comment = String.Empty;            
        }
    }
}
