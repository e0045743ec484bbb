/*
 * Imports contact-to-company date ranges from a DataTable whose rows each name a contact email, a
 * company, an optional category path and a date range. Import first parses every row into a
 * private record, then groups the records case-insensitively by contact email and by company name.
 * It then works in three passes that share one progress counter: it creates missing category
 * paths, loads or creates each company, and for each contact links the contact to its companies
 * and refreshes their date ranges. Companies must exist before the contact pass, because that pass
 * only uses companies held in the dictionary the second pass fills. Every path out of Import
 * reports a final progress message with IsFinish set, except a null table, which throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.Client.Import.Main
{
    public class ContactToCompanyDateRangeImportService : IImportService
    {
        /// <summary>
        /// The four injected services are used only during Import; categories go through the static
        /// ServerProvider and CategoryDB instead.
        /// </summary>
        private readonly ICompanyService companyService;
        private readonly IContactService contactService;
        private readonly IRelationService relationService;
        private readonly IDateRangeService dateRangeService;

        public ContactToCompanyDateRangeImportService(ICompanyService companyService,
                                                      IContactService contactService,
                                                      IRelationService relationService,
                                                      IDateRangeService dateRangeService)
        {
            this.companyService = companyService;
            this.contactService = contactService;
            this.relationService = relationService;
            this.dateRangeService = dateRangeService;
        }

        /// <summary>
        /// Runs three guarded stages (loading categories, parsing rows, importing), and each one
        /// turns an exception into a final Error report instead of throwing. Progress may be null,
        /// because every report uses the null-conditional call.
        /// </summary>
        public async Task Import(DataTable dataTable, IProgress<ImportProgress> progress, CancellationToken token)
        {
            if (dataTable == null)
                throw new ArgumentNullException(nameof(dataTable));

            // A table with no rows finishes at once as a success, without touching the server.
            if (dataTable.Rows.Count == 0)
            {
                progress?.Report(new ImportProgress
                {
                    Percent = 100,
                    Message = "Importing finished.",
                    IsFinish = true,
                    ImportResult = ImportResult.Success
                });
                return;
            }

            Category categoryRoot;
            IList<Category> allCategories;

            try
            {
                // The root category and all categories of the logged-in user are loaded before any
                // row is parsed; if either call fails, the import ends with an Error report.
                categoryRoot = ServerProvider.Server.CategoryDB.CategoryRoot();
                allCategories = ServerProvider.Server.CategoryDB.LoadAllCategoriesByUserId(Global.Global.LoginUserId);
            }
            catch (Exception ex)
            {
                progress?.Report(new ImportProgress
                {
                    Percent = 100,
                    Message = $"Error to import: {ex.Message}",
                    IsFinish = true,
                    ImportResult = ImportResult.Error
                });
                return;
            }

            IList<ContactToCompanyDateRangeRecord> records;

            try
            {
                // The root name is passed in so that every parsed category path starts with it. A
                // missing required column makes the row indexer throw here, and the import ends
                // with an Error report.
                records = ParseDataTableToCompanyRecords(dataTable, categoryRoot.Name);
            }
            catch (Exception ex)
            {
                progress?.Report(new ImportProgress
                {
                    Percent = 100,
                    Message = $"Error to import: {ex.Message}",
                    IsFinish = true,
                    ImportResult = ImportResult.Error
                });
                return;
            }

            try
            {
                // This is checked once before grouping; each later loop checks again for every
                // item.
                token.ThrowIfCancellationRequested();

                // All three collections ignore case, so "ACME" and "acme" fall into one group,
                // keyed by whichever spelling came first.
                IDictionary<string, IList<ContactToCompanyDateRangeRecord>> contactEmailAddressDateRangesDictionary = new Dictionary<string, IList<ContactToCompanyDateRangeRecord>>(StringComparer.InvariantCultureIgnoreCase);
                IDictionary<string, IList<ContactToCompanyDateRangeRecord>> companyNameDateRangesDictionary = new Dictionary<string, IList<ContactToCompanyDateRangeRecord>>(StringComparer.InvariantCultureIgnoreCase);
                ISet<string> allCategoryNameSet = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

                // A 1-based count of every record, skipped ones included, so the numbers in error
                // messages match the order of the rows.
                int researchAssignmentIndex = 0;

                foreach (ContactToCompanyDateRangeRecord record in records)
                {
                    {
                        researchAssignmentIndex++;

                        // The category is collected before the blank-field checks, so a row that
                        // is skipped below still causes its category path to be created.
                        if (!string.IsNullOrWhiteSpace(record.Category))
                            allCategoryNameSet.Add(record.Category);

                        if (string.IsNullOrWhiteSpace(record.ContactEmailAddress))
                        {
                            progress?.Report(new ImportProgress
                            {
                                Percent = 0,
                                MessageType = MessageType.Error,
                                Message = $"Research {researchAssignmentIndex}: contact email address is blank."
                            });
                            continue;
                        }

                        if (string.IsNullOrWhiteSpace(record.CompanyName))
                        {
                            progress?.Report(new ImportProgress
                            {
                                Percent = 0,
                                MessageType = MessageType.Error,
                                Message = $"Research {researchAssignmentIndex}: company name is blank."
                            });
                            continue;
                        }

                        // The same record object goes into both the contact group and the company
                        // group; the contact group is later split again by company in Handle.
                        if (!contactEmailAddressDateRangesDictionary.TryGetValue(record.ContactEmailAddress, out var tmpContactRecords))
                        {
                            tmpContactRecords = new List<ContactToCompanyDateRangeRecord>();
                            contactEmailAddressDateRangesDictionary[record.ContactEmailAddress] = tmpContactRecords;
                        }

                        tmpContactRecords.Add(record);

                        if (!companyNameDateRangesDictionary.TryGetValue(record.CompanyName, out var tmpCompanyRecords))
                        {
                            tmpCompanyRecords = new List<ContactToCompanyDateRangeRecord>();
                            companyNameDateRangesDictionary[record.CompanyName] = tmpCompanyRecords;
                        }

                        tmpCompanyRecords.Add(record);
                    }
                }

                int percent = 0;
                // One unit of progress per distinct category, company and contact. For example, 2
                // categories, 3 companies and 5 contacts give count 10; after 4 steps the reported
                // percent is 4 * 100 / 10 = 40.
                int count = allCategoryNameSet.Count + contactEmailAddressDateRangesDictionary.Count + companyNameDateRangesDictionary.Count;

                // If every row was skipped and no category was seen, there is nothing to do and
                // the import is reported as a success.
                if (count == 0)
                {
                    progress?.Report(new ImportProgress
                    {
                        Percent = 100,
                        Message = "Importing finished.",
                        IsFinish = true,
                        ImportResult = ImportResult.Success
                    });
                    return;
                }

                // Seeded with the user's existing categories keyed by Path, so path segments that
                // already exist are reused, not created again.
                IDictionary<string, Category> createdCategoryDictionary = new Dictionary<string, Category>(StringComparer.InvariantCultureIgnoreCase);

                {
                    foreach (Category ct in allCategories)
                    {
                        createdCategoryDictionary[ct.Path] = ct;
                    }
                }

                // For each distinct path the segments are walked from the root down, and any
                // missing level is created under the previous one. A failure in one path is
                // reported, the other paths go on, and percent still advances.
                foreach (string instrumentCategory in allCategoryNameSet)
                {
                    token.ThrowIfCancellationRequested();

                    progress?.Report(new ImportProgress
                    {
                        Percent = percent * 100 / count,
                        Message = $"Parsing category for '{instrumentCategory}'...."
                    });

                    try
                    {
                        IList<string> categories = GenerateCategoryList(instrumentCategory);

                        // Guid.Empty is the parent of the first segment; category builds up the
                        // path, e.g. "R", then "R\Sales", then "R\Sales\West".
                        Guid parentId = Guid.Empty;
                        string category = null;

                        foreach (string c in categories)
                        {
                            category = AppendCategory(category, c);

                            if (!createdCategoryDictionary.TryGetValue(category, out var tmpCategory))
                            {
                                tmpCategory = InternalCreate(parentId, c);
                                // The new category is stored under the Path read back from the
                                // server, so later segments and other paths find it.
                                createdCategoryDictionary[tmpCategory.Path] = tmpCategory;
                            }

                            // Each segment, found or created, becomes the parent of the next one.
                            parentId = tmpCategory.Id;
                        }
                    }
                    catch (Exception ex)
                    {
                        progress?.Report(new ImportProgress
                        {
                            Percent = percent * 100 / count,
                            MessageType = MessageType.Error,
                            Message = $"   -- Error in parsing category '{instrumentCategory}' : {ex.Message}"
                        });
                    }

                    percent++;
                }

                // Holds only the companies that loaded or were created without error; Handle
                // ignores records whose company is missing here.
                IDictionary<string, CompanyLong> companyByNameDictionary = new Dictionary<string, CompanyLong>(StringComparer.InvariantCultureIgnoreCase);

                foreach (var d in companyNameDateRangesDictionary)
                {
                    token.ThrowIfCancellationRequested();

                    progress?.Report(new ImportProgress
                    {
                        Percent = percent * 100 / count,
                        Message = $"Loading/Creating company with name='{d.Key}'...."
                    });

                    try
                    {
                        // Only the first record for a company name supplies the address, email,
                        // phone, home page and category used if the company has to be created;
                        // those fields on later rows for the same company are not used.
                        CompanyLong company = LoadOrCreate(d.Key, d.Value.First(), createdCategoryDictionary);
                        companyByNameDictionary[d.Key] = company;
                    }
                    catch (Exception ex)
                    {
                        progress?.Report(new ImportProgress
                        {
                            Percent = percent * 100 / count,
                            MessageType = MessageType.Error,
                            Message = $"    --Error in loading/creating company with name '{d.Key}' : {ex.Message}"
                        });
                    }

                    percent++;
                }

                foreach (var d in contactEmailAddressDateRangesDictionary)
                {
                    token.ThrowIfCancellationRequested();

                    progress?.Report(new ImportProgress
                    {
                        Percent = percent * 100 / count,
                        Message = $"Importing research assignment for '{d.Key}'...."
                    });

                    try
                    {
                        // The current percent is passed down so that errors reported inside Handle
                        // carry the same progress value.
                        await Handle(d.Key, d.Value, companyByNameDictionary, progress, percent * 100 / count, token);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown, so it reaches the outer handler and ends the
                        // import as Cancel instead of being reported as one contact's error.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        progress?.Report(new ImportProgress
                        {
                            Percent = percent * 100 / count,
                            MessageType = MessageType.Error,
                            Message = $"    --Error in loading contact with email '{d.Key}' : {ex.Message}"
                        });
                    }

                    percent++;
                }

                progress?.Report(new ImportProgress
                {
                    Percent = 100,
                    Message = "Importing finished.",
                    IsFinish = true,
                    ImportResult = ImportResult.Success
                });
            }
            catch (OperationCanceledException)
            {
                // Reached from any cancellation check in the three passes. Categories, companies
                // and relations saved before the cancel stay in place.
                progress?.Report(new ImportProgress
                {
                    Percent = 100,
                    Message = "Cancel importing!",
                    IsFinish = true,
                    ImportResult = ImportResult.Cancel
                });
            }
            catch (Exception ex)
            {
                // Catches anything not handled per item, such as a failure while grouping records.
                progress?.Report(new ImportProgress
                {
                    Percent = 100,
                    Message = $"Error to import: {ex.Message}",
                    IsFinish = true,
                    ImportResult = ImportResult.Error
                });
            }
        }

        /// <summary>
        /// Splits one contact's records by company, loads the contact, then saves a relation and
        /// the date ranges for each company. If the contact is not found, the exception goes up to
        /// Import, which reports it for this email.
        /// </summary>
        private async Task Handle(string contactEmailAddress, IList<ContactToCompanyDateRangeRecord> contactToCompanyDateRanges, IDictionary<string, CompanyLong> companyByNameDictionary, IProgress<ImportProgress> progress, int percent, CancellationToken token)
        {
            await Task.CompletedTask;

            // Ignores case, like the grouping in Import, so that lookups in
            // companyByNameDictionary succeed for any spelling.
            IDictionary<string, IList<ContactToCompanyDateRangeRecord>> companyNameDateRangesDictionary = new Dictionary<string, IList<ContactToCompanyDateRangeRecord>>(StringComparer.InvariantCultureIgnoreCase);

            foreach (var cr in contactToCompanyDateRanges)
            {
                // Records whose company failed to load or be created in the company pass are
                // dropped here with no further message.
                if (companyByNameDictionary.ContainsKey(cr.CompanyName))
                {
                    if (!companyNameDateRangesDictionary.TryGetValue(cr.CompanyName, out IList<ContactToCompanyDateRangeRecord> dateRangesForCompany))
                    {
                        dateRangesForCompany = new List<ContactToCompanyDateRangeRecord>();
                        companyNameDateRangesDictionary[cr.CompanyName] = dateRangesForCompany;
                    }
                    dateRangesForCompany.Add(cr);
                }
            }

            ContactLong contact = LoadOrCreate(contactEmailAddress);

            foreach (var d in companyNameDateRangesDictionary)
            {
                token.ThrowIfCancellationRequested();

                // The key always exists, since only names found in this dictionary were grouped
                // above.
                CompanyLong company = companyByNameDictionary[d.Key];

                {
                    // The relation is saved before the date ranges; an error in either is reported
                    // for this company alone, and the loop goes on to the contact's next company.
                    try
                    {
                        //relation
                        InternalSave(contact, company);

                        //date ranges
                        InternalImport(contact, company, d.Value);
                    }
                    catch (Exception ex)
                    {
                        progress?.Report(new ImportProgress
                        {
                            Percent = percent,
                            MessageType = MessageType.Error,
                            Message = $"   --Error to assign research fo contact with email address '{contactEmailAddress}' and company '{d.Key}' : {ex.Message}"
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Loads the date ranges already stored for this contact and company, appends one new range
        /// per record, and hands the whole list to Refresh. This method does not check whether a
        /// new range matches an existing one.
        /// </summary>
        private void InternalImport(ContactLong contact, CompanyLong company, IList<ContactToCompanyDateRangeRecord> contactToCompanyDateRanges)
        {
            IList<ContactToCompanyDateRange> dateRanges = dateRangeService.LoadAll(contact.Contact.Id, company.Company.Id);

            foreach (ContactToCompanyDateRangeRecord record in contactToCompanyDateRanges)
            {
                ContactToCompanyDateRange dateRange = new ContactToCompanyDateRange
                {
                    ContactFirstName = record.ContactFirstName,
                    ContactLastName = record.ContactLastName,
                    StartDate = record.StartDate,
                    EndDate = record.EndDate,
                    Comment = record.Comment
                };

                dateRanges.Add(dateRange);
            }

            dateRangeService.Refresh(contact.Contact.Id, company.Company.Id, dateRanges);
        }

        /// <summary>
        /// Normalizes a category from the sheet: splits on either slash, trims each segment and
        /// drops blank ones. For example " Sales / /West " becomes "Sales\West". Returns null for
        /// blank input or when no segment is left.
        /// </summary>
        private string CleanCategory(string category)
        {
            if (string.IsNullOrWhiteSpace(category))
                return null;

            IList<string> categoryList = new List<string>();

            // Only spaces are trimmed from the whole string here; each segment below is trimmed of
            // all whitespace.
            string[] categories = category.Trim(' ').Split('\\', '/');

            foreach (string cat in categories)
            {
                string str = cat.Trim();

                if (!string.IsNullOrWhiteSpace(str))
                    categoryList.Add(str);
            }

            return GeneratePath(categoryList);
        }

        /// <summary>
        /// Joins segments with backslashes; returns null instead of an empty string when the list
        /// is empty.
        /// </summary>
        private string GeneratePath(IList<string> categoryList)
        {
            string path = "";

            foreach (string c in categoryList)
            {
                path = AppendCategory(path, c);
            }

            if (path.Length == 0)
                return null;
            else
                return path;
        }

        /// <summary>
        /// Splits only on backslash, so it expects a path already normalized by CleanCategory or
        /// GeneratePath. It returns a List so the caller can insert the root name in front.
        /// </summary>
        private IList<string> GenerateCategoryList(string category)
        {
            return category.Split('\\').ToList();
        }

        /// <summary>
        /// A blank or whitespace-only path counts as empty, so the first segment is returned
        /// without a leading separator.
        /// </summary>
        private string AppendCategory(string path, string category)
        {
            if (!string.IsNullOrWhiteSpace(path))
                return path + @"\" + category;
            else
                return category;
        }

        /// <summary>
        /// Adds the contact-company relation only when the loaded contact does not already list
        /// this company among its business entities.
        /// </summary>
        private void InternalSave(ContactLong contact, CompanyLong company)
        {
            //relation already exists

            if (contact.BusinessEntities.FirstOrDefault(m => m.EntityType == EntityType.Company && m.Id == company.Company.Id) != null)
                return;

            relationService.AddRelation(contact.Contact.Id, company.Company.Id);
        }

        /// <summary>
        /// Despite the name, it only loads; an unknown email throws an ApplicationException, which
        /// Import reports for that contact.
        /// </summary>
        private ContactLong LoadOrCreate(string contactEmailAddress)
        {
            ContactLong contact = contactService.LoadByEmailAddress(contactEmailAddress);

            if (contact == null)
            {
                throw new ApplicationException("Contact not found");
            }

            return contact;
        }

        /// <summary>
        /// Returns an existing company as it is, so the row's address and contact details are not
        /// applied to it. Otherwise it builds a new company owned by the logged-in user from the
        /// record and saves it.
        /// </summary>
        private CompanyLong LoadOrCreate(string companyName, ContactToCompanyDateRangeRecord record, IDictionary<string, Category> categoryDictionary)
        {
            CompanyLong company = companyService.LoadByName(companyName);

            if (company == null)
            {
                string c = record.Category;
                Guid categoryId = Guid.Empty;

                // The record's category is the root-prefixed path built during parsing; if that
                // path was not created in the category pass, the company is saved without a
                // category.
                if (!string.IsNullOrWhiteSpace(c) && categoryDictionary.TryGetValue(c, out Category cc))
                    categoryId = cc.Id;

                company = new CompanyLong
                {
                    Company = new Company(),
                    OwnerEntity = new Entity(EntityType.User, Global.Global.LoginUserId),
                    BusinessEntities = new List<Entity>(),
                };

                if (categoryId != Guid.Empty)
                    company.BusinessEntities.Add(new Entity(EntityType.Category, categoryId));

                // company name
                company.Company.CompanyName = companyName;

                //address
                if (!string.IsNullOrWhiteSpace(record.CompanyStreet1) || !string.IsNullOrWhiteSpace(record.CompanyStreet2) || !string.IsNullOrWhiteSpace(record.CompanyStreet3) ||
                    !string.IsNullOrWhiteSpace(record.CompanyStreet4) || !string.IsNullOrWhiteSpace(record.City) || !string.IsNullOrWhiteSpace(record.State) ||
                    !string.IsNullOrWhiteSpace(record.ZipCode) || !string.IsNullOrWhiteSpace(record.Country))
                {
                    // A single business address is added when any address field is non-blank;
                    // State is stored as Region.
                    company.PostAddresses.Add(new PostAddress
                    {
                        Street1 = record.CompanyStreet1,
                        Street2 = record.CompanyStreet2,
                        Street3 = record.CompanyStreet3,
                        Street4 = record.CompanyStreet4,
                        City = record.City,
                        Region = record.State,
                        Zip = record.ZipCode,
                        Country = record.Country,
                        Label = "Business"
                    });
                }

                if (!string.IsNullOrWhiteSpace(record.CompanyEmailAddress))
                {
                    company.EmailAddresses.Add(new EmailAddress { Email = record.CompanyEmailAddress, Label = "Business" });
                }

                if (!string.IsNullOrWhiteSpace(record.CompanyPhoneNumber))
                {
                    company.PhoneNumbers.Add(UtilityConverter.SetPhone(record.CompanyPhoneNumber, "Business"));
                }

                if (!string.IsNullOrWhiteSpace(record.CompanyHomePage))
                    company.Company.Homepage = record.CompanyHomePage;

                // The saved company returned by the service replaces the local object, so the
                // caller gets the stored version.
                company = companyService.Save(company);
            }

            return company;
        }

        /// <summary>
        /// Creates one category under parentId (Guid.Empty for a top-level one), owned and created
        /// by the logged-in user with a UTC timestamp.
        /// </summary>
        private Category InternalCreate(Guid parentId, string category)
        {
            CategoryLong parent = new CategoryLong
            {
                Category = new Category
                {
                    OwnerId = Global.Global.LoginUserId,
                    CreatedOn = DateTime.UtcNow,
                    CreatedBy = Global.Global.LoginUserId,
                },
                OwnerEntity = new Entity(EntityType.User, Global.Global.LoginUserId)
            };

            parent.Category.Name = category;
            parent.Category.ParentId = parentId;

            // The category is read back by the returned id, so the caller gets it as stored,
            // including the Path used as the dictionary key.
            Guid id = CategoryDB.Insert("CategoryCreate", parent);

            return CategoryDB.Read(id).Category;
        }

        /// <summary>
        /// Turns each DataTable row into a record. All named columns are required except Street3
        /// and Street4.
        /// </summary>
        private IList<ContactToCompanyDateRangeRecord> ParseDataTableToCompanyRecords(DataTable dataTable, string categoryRootName)
        {
            IList<ContactToCompanyDateRangeRecord> records = new List<ContactToCompanyDateRangeRecord>();

            // The optional street columns are checked once per table; when one is absent, that
            // field is null on every record.
            bool hasCompanyStreet3 = dataTable.Columns.Contains("Street3");
            bool hasCompanyStreet4 = dataTable.Columns.Contains("Street4");

            foreach (DataRow row in dataTable.Rows)
            {
                string contactFirstName = DataHelper.Convert(typeof(string), row["Contact First Name"], true) as string;
                string contactLastName = DataHelper.Convert(typeof(string), row["Contact Last Name"], true) as string;
                string contactEmailAddress = DataHelper.Convert(typeof(string), row["Contact Email Address"], true) as string;
                string companyName = DataHelper.Convert(typeof(string), row["Company Name"], true) as string;
                // The as-casts leave a field null when the converted value is not of the requested
                // type.
                DateTime? startDate = DataHelper.Convert(typeof(DateTime?), row["Start Date"], false) as DateTime?;
                DateTime? endDate = DataHelper.Convert(typeof(DateTime?), row["End Date"], false) as DateTime?;
                string comment = DataHelper.Convert(typeof(string), row["Comment"], true) as string;
                string companyStreet1 = DataHelper.Convert(typeof(string), row["Street1"], true) as string;
                string companyStreet2 = DataHelper.Convert(typeof(string), row["Street2"], true) as string;
                string companyStreet3 = hasCompanyStreet3 ? DataHelper.Convert(typeof(string), row["Street3"], true) as string : null;
                string companyStreet4 = hasCompanyStreet4 ? DataHelper.Convert(typeof(string), row["Street4"], true) as string : null;
                string city = DataHelper.Convert(typeof(string), row["City"], true) as string;
                string state = DataHelper.Convert(typeof(string), row["State"], true) as string;
                string zipCode = DataHelper.Convert(typeof(string), row["Zip Code"], true) as string;
                string country = DataHelper.Convert(typeof(string), row["Country"], true) as string;
                string companyEmailAddress = DataHelper.Convert(typeof(string), row["Company Email Address"], true) as string;
                string companyPhoneNumber = DataHelper.Convert(typeof(string), row["Company Phone Number"], true) as string;
                string companyHomePage = DataHelper.Convert(typeof(string), row["Company Home Page"], true) as string;
                string companyCategory = DataHelper.Convert(typeof(string), row["Company Category"], true) as string;

                ContactToCompanyDateRangeRecord record = new ContactToCompanyDateRangeRecord();
                record.ContactFirstName = contactFirstName;
                record.ContactLastName = contactLastName;
                record.ContactEmailAddress = contactEmailAddress;
                record.CompanyName = companyName;
                record.StartDate = startDate;
                record.EndDate = endDate;
                record.Comment = comment;
                record.CompanyStreet1 = companyStreet1;
                record.CompanyStreet2 = companyStreet2;
                record.CompanyStreet3 = companyStreet3;
                record.CompanyStreet4 = companyStreet4;
                record.City = city;
                record.State = state;
                record.ZipCode = zipCode;
                record.Country = country;
                record.CompanyEmailAddress = companyEmailAddress;
                record.CompanyPhoneNumber = companyPhoneNumber;
                record.CompanyHomePage = companyHomePage;

                // The category is normalized and then prefixed with the root name, e.g.
                // "Sales/West" with root "R" becomes "R\Sales\West". It stays null when the cell
                // is blank.
                companyCategory = CleanCategory(companyCategory);

                if (!string.IsNullOrWhiteSpace(companyCategory))
                {
                    var categoryList = GenerateCategoryList(companyCategory);
                    categoryList.Insert(0, categoryRootName);
                    record.Category = GeneratePath(categoryList);
                }

                records.Add(record);
            }

            return records;
        }
        /// <summary>
        /// One parsed row. Category holds a root-prefixed, backslash-separated path or null; the
        /// other fields hold the converted cell values.
        /// </summary>
        private class ContactToCompanyDateRangeRecord
        {
            public string ContactEmailAddress { get; set; }

            public string ContactFirstName { get; set; }

            public string ContactLastName { get; set; }

            public DateTime? StartDate { get; set; }

            public DateTime? EndDate { get; set; }

            public string Comment { get; set; }

            public string CompanyName { get; set; }

            public string CompanyStreet1 { get; set; }

            public string CompanyStreet2 { get; set; }

            public string CompanyStreet3 { get; set; }

            public string CompanyStreet4 { get; set; }

            public string City { get; set; }

            public string State { get; set; }

            public string ZipCode { get; set; }

            public string Country { get; set; }

            public string CompanyEmailAddress { get; set; }

            public string CompanyPhoneNumber { get; set; }

            public string CompanyHomePage { get; set; }

            public string Category { get; set; }
        }
    }
}
