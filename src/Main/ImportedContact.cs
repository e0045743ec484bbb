/*
 * Gathers one contact from an import source and converts its parts into server property objects.
 * Text fields are set directly, while phone numbers, post addresses, email addresses, companies
 * and categories arrive as typed lists through Add, which appends each list to the matching
 * collection. The internal Get methods turn three of those collections into server arrays,
 * dropping blank entries and generating labels such as "Phone 1" where none was given. Import
 * hands the whole contact to Importer.InsertContact and reports success only when that returns a
 * non-empty Guid, and ReportError builds a localized message naming the contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security;
using CsvHelper;
using DevExpress.XtraEditors;
using PELDEBEX.Library.ClientLibrary;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Proxy.ServiceAgent;
using PELDEBEX.Utils.Common;
using AssignedUserInformation = PELDEBEX.ServerCluster.Entity.AssignedUserInformation;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// Overrides Add, ToString, Import and ReportError of BaseImportedEntity; the collected lists
    /// keep their import-side item types until one of the internal Get methods converts them.
    /// </summary>
    public class ImportedContact : BaseImportedEntity
    {
        #region Property

        private string _Title;

        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        private string _FirstName;

        public string FirstName
        {
            get { return _FirstName; }
            set { _FirstName = value; }
        }

        private string _MiddleName;

        public string MiddleName
        {
            get { return _MiddleName; }
            set { _MiddleName = value; }
        }

        private string _LastName;

        public string LastName
        {
            get { return _LastName; }
            set { _LastName = value; }
        }

        private string _JobTitle;

        public string JobTitle
        {
            get { return _JobTitle; }
            set { _JobTitle = value; }
        }

        private string _Comment;

        public string Comment
        {
            get { return _Comment; }
            set { _Comment = value; }
        }

        private string _Skype;

        public string Skype
        {
            get { return _Skype; }
            set { _Skype = value; }
        }

        private string _Facebook;

        public string Facebook
        {
            get { return _Facebook; }
            set { _Facebook = value; }
        }

        private string _LinkedIn;

        public string LinkedIn
        {
            get { return _LinkedIn; }
            set { _LinkedIn = value; }
        }

        private string _Twitter;

        public string Twitter
        {
            get { return _Twitter; }
            set { _Twitter = value; }
        }

        private string _WebPage;

        public string WebPage
        {
            get { return _WebPage; }
            set { _WebPage = value; }
        }

        /// <summary>
        /// Nullable and not set by the constructor, so a contact imported without a birthday has no
        /// value rather than a default date.
        /// </summary>
        private DateTime? _Birthday;

        public DateTime? Birthday
        {
            get { return _Birthday; }
            set { _Birthday = value; }
        }

        /// <summary>
        /// These collections are public fields created empty in the constructor; Add appends to
        /// them, and the three Get methods treat a null or empty list the same way by returning an
        /// empty array.
        /// </summary>
        public List<ImportCompany> Companies;

        public List<ImportPhoneNumber> PhoneNumbers;

        public List<ImportPostAddress> PostAddresses;

        public List<ImportEmailAddress> EmailAddresses;

        public List<ImportCategory> Categories;


        #endregion

        #region Constructor

        /// <summary>
        /// The lists and most text fields start empty, but Facebook, LinkedIn and Twitter stay null
        /// and Birthday has no value until an importer sets them.
        /// </summary>
        public ImportedContact()
        {
            Companies = new List<ImportCompany>();
            PhoneNumbers = new List<ImportPhoneNumber>();
            PostAddresses = new List<ImportPostAddress>();
            EmailAddresses = new List<ImportEmailAddress>();
            Categories = new List<ImportCategory>();

            Title = string.Empty;
            FirstName = string.Empty;
            MiddleName = string.Empty;
            LastName = string.Empty;
            JobTitle = string.Empty;
            Comment = string.Empty;
            Skype = string.Empty;
            WebPage = string.Empty;
        }

        #endregion

        #region Method

        /// <summary>
        /// AddRange keeps entries already present, so repeated Add calls accumulate and duplicate
        /// entries are kept; the same holds for the four Add methods that follow.
        /// </summary>
        private void AddCompanies(IEnumerable<ImportCompany> companies)
        {
            Companies.AddRange(companies);
        }

        private void AddPhoneNumbers(IEnumerable<ImportPhoneNumber> phoneNumbers)
        {
            PhoneNumbers.AddRange(phoneNumbers);
        }

        private void AddPostAddresses(IEnumerable<ImportPostAddress> postAddresses)
        {
            PostAddresses.AddRange(postAddresses);
        }

        private void AddEmailAddresses(IEnumerable<ImportEmailAddress> emailAddresses)
        {
            EmailAddresses.AddRange(emailAddresses);
        }

        private void AddCategories(IEnumerable<ImportCategory> categories)
        {
            Categories.AddRange(categories);
        }

        /// <summary>
        /// Dispatches on the exact runtime type, so null, an array, a subclass of List&lt;T&gt; or
        /// a list of any other item type is ignored without an error; only the five listed list
        /// types reach a collection.
        /// </summary>
        public override void Add(object list)
        {
            if (list == null)
                return;

            Type type = list.GetType();
            if(type != typeof(List<ImportPhoneNumber>) && type != typeof(List<ImportPostAddress>) && type != typeof(List<ImportEmailAddress>) && type != typeof(List<ImportCompany>) && type != typeof(List<ImportCategory>))
                return;

            if (type == typeof(List<ImportPhoneNumber>))
            {
                List<ImportPhoneNumber> arr = (List<ImportPhoneNumber>)list;
                AddPhoneNumbers(arr);
            }
            else if (type == typeof(List<ImportPostAddress>))
            {
                List<ImportPostAddress> arr = (List<ImportPostAddress>)list;
                AddPostAddresses(arr);
            }
            else if (type == typeof(List<ImportEmailAddress>))
            {
                List<ImportEmailAddress> arr = (List<ImportEmailAddress>)list;
                AddEmailAddresses(arr);
            }
            else if (type == typeof(List<ImportCompany>))
            {
                List<ImportCompany> arr = (List<ImportCompany>)list;
                AddCompanies(arr);
            }
            else if(type == typeof(List<ImportCategory>))
            {
                List<ImportCategory> arr = (List<ImportCategory>)list;
                AddCategories(arr);
            }
        }

        /// <summary>
        /// Builds a multi-line summary: first and last name, then one "key value" line per MetaData
        /// entry, then each phone number's own ToString on its own line, and finally the comment
        /// with no trailing newline. Example: Ann Lee with one metadata pair Source=CSV, no phones
        /// and an empty comment gives "Ann Lee", "Source CSV" and an empty last line.
        /// </summary>
        public override string ToString()
        {
            string mList = MetaData.Aggregate("", (current, m) => current + m.Key + " " + m.Value + Environment.NewLine);
            string phoneString = PhoneNumbers.Aggregate("", (current, p) => current + p + Environment.NewLine);

            return FirstName + " " + LastName + Environment.NewLine + mList + phoneString + Comment;
        }

        /// <summary>
        /// The categories map and the errors list are passed by reference so InsertContact can
        /// change them; a returned Guid.Empty counts as a failed import.
        /// </summary>
        public override bool Import(ImportParam importParam, ref Dictionary<Guid, Guid> categories,
            ref List<string> errors)
        {
            return Importer.InsertContact(this, importParam, ref categories, ref errors) != Guid.Empty;
        }


        #endregion

        #region private method

        internal PELDEBEX.ServerCluster.Property.EmailAddress[] GetEmailAddresses()
        {
            // Returns an empty array rather than null, so callers can iterate the result without a
            // check.
            if(EmailAddresses == null || EmailAddresses.Count == 0)
                return new ServerCluster.Property.EmailAddress[0];

            List<PELDEBEX.ServerCluster.Property.EmailAddress> r = new List<ServerCluster.Property.EmailAddress>();

            int index = 1;
            foreach (ImportEmailAddress rAddress in EmailAddresses)
            {
                if (string.IsNullOrEmpty(rAddress.EmailAddress) || !PELDEBEX.Utils.Common.RegEx.IsValidEmailAddress(rAddress.EmailAddress))
                    continue;

                string label = string.IsNullOrEmpty(rAddress.Label) ? "Work " + index : rAddress.Label;
                r.Add(new PELDEBEX.ServerCluster.Property.EmailAddress()
                {
                    Email = rAddress.EmailAddress,
                    Label = label,
                });

                // Advances only for kept addresses, labelled or not; a skipped entry does not use
                // up a number.
                index++;
            }

            return r.ToArray();
        }

        /// <summary>
        /// Converts imported phone numbers into server PhoneNumber objects in one of two ways per
        /// entry: with an empty PhoneNumber text it copies the separate country code, area code,
        /// local number and extension; otherwise it passes the entry's text to
        /// UtilityConverter.SetPhone. Unlabelled entries get "Phone n", where n counts only
        /// unlabelled kept entries: unlabelled, "Mobile", unlabelled gives "Phone 1", "Mobile",
        /// "Phone 2".
        /// </summary>
        internal PELDEBEX.ServerCluster.Property.PhoneNumber[] GetPhoneNumbers()
        {
            if (PhoneNumbers == null || PhoneNumbers.Count == 0)
                return new ServerCluster.Property.PhoneNumber[0];

            int index = 0;

            List<PELDEBEX.ServerCluster.Property.PhoneNumber> r = new List<ServerCluster.Property.PhoneNumber>();
            foreach (ImportPhoneNumber imPhn in PhoneNumbers)
            {
                if (string.IsNullOrEmpty(imPhn.PhoneNumber))
                {
                    // An entry with neither combined text nor any part is dropped before a label
                    // number is drawn, so it leaves no gap in the numbering.
                    if (string.IsNullOrEmpty(imPhn.AreaCode) && string.IsNullOrEmpty(imPhn.CountryCode)
                                                             && string.IsNullOrEmpty(imPhn.Extension) &&
                                                             string.IsNullOrEmpty(imPhn.Phone))
                        continue;

                    // The counter starts at 0 and is raised inside the expression before use, so
                    // the first generated label is "Phone 1"; the increment runs only when the
                    // label is empty.
                    string label = string.IsNullOrEmpty(imPhn.Label) ? "Phone " + (index += 1) : imPhn.Label;
                    // Missing parts become empty strings instead of null, and SMS support is
                    // decided from the label alone through PhoneNumberUtil.IsSupportSMS.
                    PELDEBEX.ServerCluster.Property.PhoneNumber tel = new PELDEBEX.ServerCluster.Property.PhoneNumber()
                    {
                        Label = label,

                        LocalNumber = string.IsNullOrEmpty(imPhn.Phone) ? string.Empty : imPhn.Phone,
                        Extension = string.IsNullOrEmpty(imPhn.Extension) ? string.Empty : imPhn.Extension,
                        AreaCode = string.IsNullOrEmpty(imPhn.AreaCode) ? string.Empty : imPhn.AreaCode,
                        CountryCode = string.IsNullOrEmpty(imPhn.CountryCode) ? string.Empty : imPhn.CountryCode,
                        IsSupportSMS = PhoneNumberUtil.IsSupportSMS(label)
                    };
                    r.Add(tel);

                    continue;
                }
                else
                {
                    string label = string.IsNullOrEmpty(imPhn.Label) ? "Phone " + (index += 1) : imPhn.Label;
                    // The text passed is the entry's ToString result rather than the PhoneNumber
                    // property itself; an entry with non-empty text is kept whatever SetPhone
                    // makes of it.
                    PELDEBEX.ServerCluster.Property.PhoneNumber tel = UtilityConverter.SetPhone(imPhn.ToString(), label);
                    // Assigned after conversion, so the label-based SMS flag replaces whatever
                    // value SetPhone put on the object.
                    tel.IsSupportSMS = PhoneNumberUtil.IsSupportSMS(label);
                    r.Add(tel);
                }
            }

            return r.ToArray();
        }

        /// <summary>
        /// Converts imported post addresses into server PostAddress objects. A non-empty free-text
        /// PostAddress is parsed by PostAddress.ParsePostAddress, and if that returns null the
        /// whole text goes into Street1; otherwise the separate fields are copied, with Province
        /// mapped to Region and PostalCode to Zip.
        /// </summary>
        internal PELDEBEX.ServerCluster.Property.PostAddress[] GetPostAddresses()
        {
            if (PostAddresses == null || PostAddresses.Count == 0)
                return new ServerCluster.Property.PostAddress[0];

            int index = 0;
            List<ServerCluster.Property.PostAddress> postAddresses = new List<ServerCluster.Property.PostAddress>();
            foreach (ImportPostAddress importPostAddress in PostAddresses)
            {
                ServerCluster.Property.PostAddress pa = new PELDEBEX.ServerCluster.Property.PostAddress();
                // Unlike the phone and email counters, this one advances before the emptiness
                // check, so a skipped unlabelled entry still uses a number: an unlabelled blank
                // entry followed by an unlabelled entry with a city gives "Address 2".
                string currentLabel = string.IsNullOrEmpty(importPostAddress.Label) ? "Address " + (index += 1) : importPostAddress.Label;
                pa.Label = currentLabel;
                if (string.IsNullOrEmpty(importPostAddress.PostAddress))
                {
                    // An entry with no free text and every separate field empty is skipped and
                    // adds nothing to the result.
                    if (string.IsNullOrEmpty(importPostAddress.Street1) && string.IsNullOrEmpty(importPostAddress.Street2)
                                                                        && string.IsNullOrEmpty(importPostAddress.Street3) && string.IsNullOrEmpty(importPostAddress.Street4) && string.IsNullOrEmpty(importPostAddress.City)
                                                                        && string.IsNullOrEmpty(importPostAddress.Province) && string.IsNullOrEmpty(importPostAddress.PostalCode) &&
                                                                        string.IsNullOrEmpty(importPostAddress.Country)) continue;

                    // Values are copied as they are, so null parts stay null here, unlike the
                    // phone parts, which are turned into empty strings.
                    pa.Street1 = importPostAddress.Street1;
                    pa.Street2 = importPostAddress.Street2;
                    pa.Street3 = importPostAddress.Street3;
                    pa.Street4 = importPostAddress.Street4;
                    pa.City = importPostAddress.City;
                    pa.Region = importPostAddress.Province;
                    pa.Zip = importPostAddress.PostalCode;
                    pa.Country = importPostAddress.Country;
                    postAddresses.Add(pa);
                }
                else
                {
                    PELDEBEX.ServerCluster.Property.PostAddress pa1 =
                        Library.ClientLibrary.PostAddress.ParsePostAddress(importPostAddress.PostAddress);
                    // The parsed object replaces pa and so needs the label copied onto it; when
                    // parsing fails, pa keeps its label and takes the full text in Street1.
                    if (pa1 != null)
                    {
                        pa1.Label = currentLabel;
                        pa = pa1;
                    }
                    else
                        pa.Street1 = importPostAddress.PostAddress;

                    postAddresses.Add(pa);
                }
            }

            return postAddresses.ToArray();
        }

        #endregion

        /// <summary>
        /// Formats the "$Error_AddItemFormat" resource with the lower-cased contact entity name and
        /// the ToString text of a temporary server Contact that holds only the first and last name,
        /// so the name appears as that Contact class renders it.
        /// </summary>
        public override string ReportError()
        {
            string message = Language.LanguageService.GetString("$Error_AddItemFormat",
                new object[]
                {
                    PELDEBEX.Client.Config.EntityName.Contact.ToLower(),
                    new PELDEBEX.ServerCluster.Entity.Contact()
                            {
                                FirstName = FirstName,
                                LastName = LastName
                            }
                        .ToString(),
                });

            return message;
        }
    }
}
