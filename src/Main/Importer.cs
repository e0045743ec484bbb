/*
 * Imports contact, company, project, task and calendar rows into the server stores, one row per
 * call. Each row either creates a record or, when an existing one is matched by email, name or
 * subject, is kept, merged in or written over, as ImportParam.ImportOption says. Project and task
 * lookups read caches that only Init fills, and Init also clears the per-run set of companies
 * already handled. A contact row goes through ProcessImportedCompanies, the duplicate searches,
 * InsertNewContact, MergeContact or UpdateContact, and ends with company-contact relations.
 * Failures are mostly caught per step, logged and added to the caller's errors list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LanguageService = PELDEBEX.Client.Language.LanguageService;

using Microsoft.Extensions.Logging;

using Shared = PELDEBEX.Client.Access.Cache.Shared;

using SqlDateTime = System.Data.SqlTypes.SqlDateTime;
using SqlTypes = System.Data.SqlTypes;

using PELDEBEX.Client.Framework.Business;

using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Extension;
using PELDEBEX.ServerCluster.IM;
using PELDEBEX.ServerCluster.MetaData;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Relation;

using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Mail;

namespace PELDEBEX.Client.Import.Main
{
    using Global = PELDEBEX.Client.Global.Global;

    /// <summary>
    /// Handles Importing of Contacts
    /// </summary>
    public static class Importer
    {
        #region Logging
        /// <summary>
        /// Created once, from the static initializer, for the declaring type that reflection finds
        /// there, which is Importer itself. The same instance logs every step and is also passed
        /// into the DB Insert and Update calls.
        /// </summary>
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
        #endregion Logging

        /// <summary>
        /// List of IDs of companies that are already in the database
        /// </summary>
        private static Dictionary<Guid, Guid> preexistingCompanies = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Filled by Init and read by InsertTask and UpdateTask. InsertTask takes the last entry
        /// whose name equals the imported status, ignoring case. UpdateTask falls back to the
        /// single entry flagged IsDefault. The field stays null until Init has loaded it.
        /// </summary>
        private static IList<TaskStatus> TaskStatuses;
        /// <summary>
        /// Task priority cache from Init, matched by name the same way as the statuses. With no
        /// match, UpdateTask uses the IsDefault entry here, while InsertTask falls back to
        /// TaskGlobal's list instead.
        /// </summary>
        private static IList<TaskPriority> TaskPriorities;
        /// <summary>
        /// Task type cache from Init, resolved by name like statuses and priorities in InsertTask
        /// and UpdateTask.
        /// </summary>
        private static IList<TaskType> TaskTypes;
        /// <summary>
        /// Project properties keyed by id, loaded once by Init. Priority and status share this one
        /// dictionary, so GetProjectPropertyId filters on PropertyType as well as name to tell them
        /// apart.
        /// </summary>
        private static IDictionary<Guid, ProjectProperty> ProjectPropertyDict;
        /// <summary>
        /// Project types from Init; GetProjectTypeId returns the first one whose name equals the
        /// imported type, ignoring case.
        /// </summary>
        private static IList<ProjectType> ProjectTypes;
        /// <summary>
        /// Calendar categories from Init; GetLabelIdFromName maps an event's comma-separated label
        /// to the first matching category id.
        /// </summary>
        private static IList<CalendarCategory> Calendar_Categories;

        /// <summary>
        /// Preload metadata, so that they are not repeatedly fetched from the DB
        /// </summary>
        /// <returns></returns>
        public static bool Init()
        {
            // The loads run in order inside one try. An exception from any call is logged and Init
            // returns false. Caches assigned before that call are refreshed, and later ones keep
            // what they held before, which is null on a first run.
            try
            {
                // A new dictionary clears the once-per-run merge guard that
                // ProcessImportedCompanies checks. A company merged during an earlier run can
                // therefore be merged again after the next Init.
                preexistingCompanies = new Dictionary<Guid, Guid>();

                // Each metadata list is fetched from the server once here, so the per-row lookups
                // for project properties, project types, task statuses, priorities, types and
                // calendar labels scan memory instead of calling the server.
                ProjectPropertyDict = Client.Access.Proxy.ServerProvider.Server.ProjectPropertyDB.LoadAll();
                ProjectTypes = Client.Access.Proxy.ServerProvider.Server.ProjectTypeDB.LoadAll();

                TaskStatuses = Client.Access.Proxy.ServerProvider.Server.TaskStatusDB.LoadAll();
                TaskPriorities = Client.Access.Proxy.ServerProvider.Server.TaskPriorityDB.LoadAll();
                TaskTypes = Client.Access.Proxy.ServerProvider.Server.TaskTypeDB.LoadAll();

                Calendar_Categories = Client.Access.Proxy.ServerProvider.Server.CalendarCategoryDB.ReadAll();

                return true;
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "Init");
                return false;
            }
        }

        /// <summary>
        /// Adds a new contact to the database
        /// </summary>
        /// <param name="importedContact">Contact information</param>
        /// <param name="importParam">Import parameters</param>
        /// <param name="categories">List (Guid, Guid) to maintain unique categories</param>
        /// <returns>The ID of the inserted contact</returns>
        public static Guid InsertContact(ImportedContact importedContact, ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            // Stays Guid.Empty unless the contact part runs. A None row or a Company-only row
            // therefore returns Guid.Empty, even when companies were inserted or updated.
            Guid retVal = Guid.Empty;
            // Empty by default, so the relation step at the end has nothing to link when no
            // companies were processed.
            Guid[] companyIds = Array.Empty<Guid>();

            InsertOption insertOption;
            // The row is classified by whether any name part is present and whether it lists
            // companies. Example: all three names empty and no companies gives None, and nothing
            // is written. The same empty names with one company give Company. A last name with no
            // companies gives Contact. A last name plus a company gives Both.
            if (string.IsNullOrEmpty(importedContact.FirstName) && string.IsNullOrEmpty(importedContact.LastName) && string.IsNullOrEmpty(importedContact.MiddleName)
                && (importedContact.Companies == null || importedContact.Companies.Count == 0))
            {
                insertOption = InsertOption.None;
            }
            // import company only
            else if (string.IsNullOrEmpty(importedContact.FirstName) && string.IsNullOrEmpty(importedContact.LastName) && string.IsNullOrEmpty(importedContact.MiddleName)
                && (importedContact.Companies != null && importedContact.Companies.Count > 0))
            {
                insertOption = InsertOption.Company;
            }
            // import contact only
            else if ((importedContact.Companies == null || importedContact.Companies.Count == 0))
            {
                insertOption = InsertOption.Contact;
            }
            else
            {
                // import company first
                insertOption = InsertOption.Both;
            }

            // Companies are resolved before the contact so their ids are ready for InsertRelations
            // at the end. Their category links are made inside ProcessImportedCompanies.
            if (insertOption == InsertOption.Both || insertOption == InsertOption.Company)
            {
                //company information must be inserted first
                companyIds = ProcessImportedCompanies(importedContact, importParam, ref categories, ref errors);
                //make sure that retrieved companies would never be overwritten
                //this may be a problem with Insert actions when a company is created with a new ownerid.
                foreach (var item in companyIds)
                {
                    // Marking each resolved id makes later rows in this run that name the same
                    // company skip MergeCompany under the Merge option. Only the first row's data
                    // is merged into a company that already existed; the Update option ignores
                    // this set. Example: rows one and two both list a stored company; row one
                    // merges into it, row two only links to it.
                    if (!preexistingCompanies.ContainsKey(item))
                        preexistingCompanies.Add(item, item);
                }
            }

            if (insertOption == InsertOption.Both || insertOption == InsertOption.Contact)
            {
                // The timing scope wraps the duplicate search and the insert, merge or update that
                // follows, so its measurement covers all of them.
                using (var executionTime = new MeasureExecutionTime("Importer.Insert.CheckContactExist"))
                {
                    try
                    {
                        // Duplicate search order: without emails, a name search runs only when
                        // duplicates are disallowed. With emails, the email search always runs,
                        // and the name search is a fallback only when duplicates are disallowed.
                        // So AllowDuplicateContact set to true still merges into, or updates, a
                        // contact found by email.
                        EmailAddress[] emailAddresses = importedContact.GetEmailAddresses();
                        if (emailAddresses == null || emailAddresses.Length == 0)
                        {
                            if (!importParam.AllowDuplicateContact)
                            {
                                string firstName = importedContact.FirstName;
                                string lastName = importedContact.LastName;

                                // Only first and last name take part in the match; the middle name
                                // is ignored, so two rows differing only in middle name resolve to
                                // the same contact.
                                retVal = SearchContactName(firstName, lastName);
                            }
                        }
                        else
                        {
                            // Gives the contact that owns the first imported address registered as
                            // a default email, or Guid.Empty.
                            retVal = SearchContactByEmail(emailAddresses);

                            if (!importParam.AllowDuplicateContact && retVal == Guid.Empty)
                            {
                                //if no email is found, look for duplicate name
                                string firstName = importedContact.FirstName;
                                string lastName = importedContact.LastName;

                                retVal = SearchContactName(firstName, lastName);
                            }
                        }

                        // Guid.Empty means a new contact is created, and its id becomes the
                        // result, or Guid.Empty when the insert fails. A found id leads into the
                        // ImportOption switch instead.
                        if (retVal == Guid.Empty)
                        {
                            retVal = InsertNewContact(importedContact, importParam, ref categories, ref errors);
                        }
                        else
                        {
                            switch (importParam.ImportOption)
                            {
                                case ContactImportOption.Keep:
                                    // Keep leaves the stored contact untouched but still adds the
                                    // row's ReportError text to errors, with a null exception.
                                    // retVal keeps the found id, so a Both row still gets its
                                    // company relations.
                                    ReportImportError(errors, importedContact, null);
                                    break;
                                case ContactImportOption.Merge:
                                    // Merge logs the row's names and its first email, when there
                                    // is one, before merging additively.
                                    Logger.LogInformation("Contact exists, DB contact will be updated; imported {_0} {_1} Email {_2}",
                                                             importedContact.FirstName,
                                                            importedContact.LastName,
                                                            importedContact.EmailAddresses?.Count > 0 ? importedContact.EmailAddresses[0].EmailAddress : null
                                                            );
                                    MergeContact(retVal, importedContact, importParam, ref categories, ref errors);
                                    break;
                                case ContactImportOption.Update:
                                    UpdateContact(retVal, importedContact, importParam, ref categories, ref errors);
                                    break;
                                // Any other option value falls through to the same additive merge
                                // as Merge.
                                default:
                                    MergeContact(retVal, importedContact, importParam, ref categories, ref errors);
                                    break;

                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // This log call passes no exception object. ReportImportError below logs
                        // the exception together with the row's ReportError text and adds that
                        // text to errors.
                        Logger.LogError("Importer.Insert.CheckContactExist: imported {_0} {_1} Email {_2}",
                                       importedContact.FirstName,
                                        importedContact.LastName,
                                      importedContact.EmailAddresses?.Count > 0 ? importedContact.EmailAddresses[0].EmailAddress : null
    );
                        ReportImportError(errors, importedContact, exception);
                        // Returning here skips InsertRelations, while companies already processed
                        // for this row stay written.
                        return Guid.Empty;
                    }
                }
            }

            // Relations are made only for Both rows with a resolved contact. InsertRelations skips
            // pairs already stored, so importing the same row again adds no duplicate relations.
            if (insertOption == InsertOption.Both && retVal != Guid.Empty)
            {
                InsertRelations(retVal, companyIds);
            }
            return retVal;
        }
        /// <summary>
        /// Search contact name in DB
        /// </summary>
        /// <param name="firstName">Contact firstname</param>
        /// <param name="lastName">Contact lastname</param>
        /// <returns>Contact ID, or Guid.Empty if contact is not found</returns>
        public static Guid SearchContactName(string firstName, string lastName)
        {
            // The ContactItem is built only to compose the combined Name from first and last name,
            // in the form the name lookup takes.
            ContactItem contactItem = new ContactItem { FirstName = firstName, LastName = lastName };
            IList<Guid> contactIds = Shared.ContactDB.GetContactsFromName(contactItem.Name);
            // When several contacts share the name, the first id in the returned order wins; an
            // empty list gives Guid.Empty.
            if (contactIds.Count > 0)
            {
                return contactIds[0];
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Search company name in DB
        /// </summary>
        /// <param name="name">Name of company to search for</param>
        /// <returns>Company ID, or Guid.Empty if company is not found</returns>
        public static Guid SearchCompanyName(string name)
        {
            // Same pattern for companies: the name passes through a CompanyItem and the first
            // returned id wins, or Guid.Empty when none match.
            CompanyItem company = new CompanyItem { CompanyName = name };
            IList<Guid> companyIds = Shared.CompanyDB.GetCompaniesFromName(company.CompanyName);
            if (companyIds.Count > 0)
            {
                return companyIds[0];
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Search contact based on email addresses
        /// </summary>
        /// <param name="emailAddresses">List of email addresses</param>
        /// <returns>A contact id, or Guid.Empty if no contact is found</returns>
        public static Guid SearchContactByEmail(EmailAddress[] emailAddresses)
        {
            // Addresses are tried in array order, and the first one registered as some contact's
            // default email decides. Example: for [a, b], where only b is a default email, b's
            // contact id is returned. InsertContact calls this only with a non-empty array.
            foreach (EmailAddress emailAddress in emailAddresses)
            {
                //search contact based on email address
                Guid contactId = Shared.ContactDB.GetContactIdFromDefaultEmailAddress(emailAddress.Email);
                if (contactId != Guid.Empty)
                {
                    return contactId;
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Links every company id to one contact, with the company as the source entity and
        /// relation type NONE. An exception stops the remaining companies for this contact and is
        /// only logged, so it never reaches the caller's errors list.
        /// </summary>
        private static void InsertRelations(Guid contactId, IEnumerable<Guid> guids)
        {
            try
            {
                foreach (Guid companyId in guids)
                {
                    EntityRelationItem entityRelationItem = new EntityRelationItem(EntityType.company, companyId, EntityType.contact, contactId, EntityRelationType.NONE);
                    // The Contains check keeps repeated imports of the same contact-company pair
                    // from inserting the relation twice.
                    if (!Shared.EntityRelationDB.Contains(entityRelationItem))
                    {
                        Shared.EntityRelationDB.Insert(Logger, entityRelationItem);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "InsertRelation");
            }
        }

        /// <summary>
        /// Resolves each company listed on a contact row to an id. Blank names are skipped; a
        /// stored match is merged, updated or kept per ImportOption; otherwise a new company is
        /// inserted. Every resolved id then gets the row's categories and is collected once. An
        /// exception anywhere stops the row's remaining companies and returns the ids gathered so
        /// far.
        /// </summary>
        private static Guid[] ProcessImportedCompanies(ImportedContact importedContact, ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            List<Guid> retVal = new List<Guid>();

            try
            {
                // InsertContact calls this only for Company or Both rows, where Companies is
                // non-null and has at least one entry.
                foreach (ImportCompany importedCompany in importedContact.Companies)
                {
                    using (var executionTime = new MeasureExecutionTime("Importer.Insert.CheckCompanyExist"))
                    {
                        string company = importedCompany.Company;
                        if (string.IsNullOrEmpty(company))
                        {
                            continue;
                        }

                        Guid companyId = Guid.Empty;
                        // With AllowDuplicateCompany on, the search is skipped and companyId stays
                        // Guid.Empty, so a new company is inserted even when one with the same
                        // name exists.
                        if (!importParam.AllowDuplicateCompany)
                        {
                            companyId = SearchCompanyName(company);
                        }

                        if (companyId != Guid.Empty)
                        {
                            using (var executionTime2 = new MeasureExecutionTime("Importer.Insert.AlreadyExists"))
                            {
                                //company exists already
                                switch (importParam.ImportOption)
                                {
                                    case ContactImportOption.Merge:
                                        // The preexistingCompanies guard lets each stored company
                                        // be merged at most once per run; InsertContact adds the
                                        // ids after this method returns.
                                        if (!preexistingCompanies.ContainsKey(companyId))
                                        {
                                            MergeCompany(companyId, importedContact, importedCompany, ref errors);
                                        }
                                        break;
                                    case ContactImportOption.Update:
                                        UpdateCompany(companyId, importedContact, importedCompany, ref errors);
                                        break;
                                    // Keep changes nothing on the company, but its id is still
                                    // collected, so the contact gets linked to it and the row's
                                    // categories are still applied.
                                    case ContactImportOption.Keep:
                                        //properties to keep are not handled for now
                                        break;
                                }
                                // Both adds to retVal are guarded by Contains, so each id appears
                                // once in the result even when a row lists the same company twice.
                                if (!retVal.Contains(companyId))
                                {
                                    retVal.Add(companyId);
                                }
                            }
                        }
                        else
                        {
                            // A new company is owned by the logged-in user, through OwnerEntity
                            // and through Company.OwnerId set below, and starts with no business
                            // entities.
                            CompanyLong companyLong = new CompanyLong { Company = new Company(), OwnerEntity = new Entity(EntityType.user, Global.LoginUserId), BusinessEntities = new Entity[] { } };
                            companyLong.Company.CompanyName = company;
                            companyLong.Company.Homepage = importedCompany.WebPage;
                            companyLong.Company.Comment = importedCompany.Comment;
                            companyLong.Company.OwnerId = Global.LoginUserId;
                            // Phone numbers and post addresses come from the contact row rather
                            // than the company entry, so every new company on the row receives the
                            // contact's numbers and addresses.
                            PhoneNumber[] phoneNumbers = importedContact.GetPhoneNumbers();
                            PostAddress[] postAddresses = importedContact.GetPostAddresses();

                            if (!string.IsNullOrEmpty(importedCompany.EmailAddress))
                            {
                                // The label is the lowercased localized text for the resource key;
                                // the single imported email becomes the default.
                                var defaultEmailLabel = LanguageService.GetString("_TXT_EMAIL").ToLower();
                                companyLong.EmailAddresses = new EmailAddress[1];
                                companyLong.EmailAddresses[0] = new EmailAddress { Email = importedCompany.EmailAddress, Label = defaultEmailLabel, IsDefault = true };
                            }
                            if (phoneNumbers != null && phoneNumbers.Length > 0)
                            {
                                companyLong.PhoneNumbers = phoneNumbers;
                                // Only the first entry is marked as default; the flags on the
                                // other entries stay as the import supplied them.
                                companyLong.PhoneNumbers[0].IsDefault = true;
                            }
                            if (postAddresses != null && postAddresses.Length > 0)
                            {
                                companyLong.PostAddresses = postAddresses;
                                companyLong.PostAddresses[0].IsDefault = true;
                            }
                            if (!string.IsNullOrEmpty(importedCompany.Facebook) ||
                                !string.IsNullOrEmpty(importedCompany.LinkedIn) ||
                                !string.IsNullOrEmpty(importedCompany.Twitter))
                            {
                                // An IM account is created only when at least one of its fields is
                                // given, and absent fields are stored as empty strings rather than
                                // null. EntityId copies the new Company object's Id as it stands
                                // before the insert.
                                companyLong.IMAccount = new IMAccount
                                {
                                    EntityId = companyLong.Company.Id,
                                    EntityType = EntityType.company,
                                    Facebook = string.IsNullOrEmpty(importedCompany.Facebook) ? string.Empty : importedCompany.Facebook,
                                    LinkedIn = string.IsNullOrEmpty(importedCompany.LinkedIn) ? string.Empty : importedCompany.LinkedIn,
                                    Twitter = string.IsNullOrEmpty(importedCompany.Twitter) ? string.Empty : importedCompany.Twitter
                                };
                            }

                            // Extension has to exist before SetCompanyMetaData runs, since that
                            // method writes straight into Extension.Extensions.
                            if (companyLong.Extension == null)
                            {
                                companyLong.Extension = new CompanyExtension { Id = companyLong.Company.Id, IsRemoved = false };
                            }
                            SetCompanyMetaData(ref companyLong, importedContact);

                            // Insert returns the new id. Guid.Empty keeps the company out of the
                            // result and skips its categories.
                            companyId = Shared.CompanyDB.Insert(Logger, companyLong);
                        }

                        if (companyId != Guid.Empty)
                        {
                            // Runs for new and existing companies alike, including under Keep, so
                            // categories are linked on every pass.
                            PopulateCategory(companyId, importParam.LinkOption, importedContact, ref categories, ref errors);
                            if (!retVal.Contains(companyId))
                            {
                                retVal.Add(companyId);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Reported with the row's ReportError text. Ids resolved before the failure are
                // still returned, and InsertContact still links them.
                ReportImportError(errors, importedContact, exception);
            }

            return retVal.ToArray();
        }


        /// <summary>
        /// Writes the row's values over a stored company. Homepage and Comment are always replaced.
        /// Phones, post addresses and email are replaced only when the import has some, and each IM
        /// field only when non-empty. SetCompanyMetaData then overwrites every metadata column the
        /// import supplies. Failures are reported against the row.
        /// </summary>
        private static void UpdateCompany(Guid companyId, ImportedContact importedContact, ImportCompany importedCompany, ref List<string> errors)
        {
            try
            {
                CompanyLong companyLong = Shared.CompanyDB.Read(companyId);

                PhoneNumber[] phoneNumbers = importedContact.GetPhoneNumbers();
                PostAddress[] postAddresses = importedContact.GetPostAddresses();

                if (phoneNumbers != null && phoneNumbers.Length > 0)
                {
                    companyLong.PhoneNumbers = phoneNumbers;
                    companyLong.PhoneNumbers[0].IsDefault = true;
                }

                // Assigned without an emptiness check, so an empty WebPage or Comment on the
                // import clears the stored value.
                companyLong.Company.Homepage = importedCompany.WebPage;
                companyLong.Company.Comment = importedCompany.Comment;

                if (!string.IsNullOrEmpty(importedCompany.EmailAddress))
                {
                    string defaultEmailLabel = LanguageService.GetString("_TXT_EMAIL").ToLower();
                    // Replaces the whole email list with the single imported address as default,
                    // so other stored addresses are dropped.
                    companyLong.EmailAddresses = new EmailAddress[1];
                    companyLong.EmailAddresses[0] = new EmailAddress { Label = defaultEmailLabel, Email = importedCompany.EmailAddress, IsDefault = true };
                }

                if (postAddresses != null && postAddresses.Length > 0)
                {
                    companyLong.PostAddresses = postAddresses;
                    companyLong.PostAddresses[0].IsDefault = true;
                }

                // Each IM field creates the account when it is first needed and sets only its own
                // value, so fields missing from the import keep their stored values.
                if (!string.IsNullOrEmpty(importedCompany.Facebook))
                {
                    if (companyLong.IMAccount == null)
                    {
                        companyLong.IMAccount = new IMAccount { EntityType = EntityType.company, EntityId = companyLong.Company.Id };
                    }
                    companyLong.IMAccount.Facebook = importedCompany.Facebook;
                }

                if (!string.IsNullOrEmpty(importedCompany.LinkedIn))
                {
                    if (companyLong.IMAccount == null)
                    {
                        companyLong.IMAccount = new IMAccount { EntityType = EntityType.company, EntityId = companyLong.Company.Id };
                    }
                    companyLong.IMAccount.LinkedIn = importedCompany.LinkedIn;
                }


                if (!string.IsNullOrEmpty(importedCompany.Twitter))
                {
                    if (companyLong.IMAccount == null)
                    {
                        companyLong.IMAccount = new IMAccount { EntityType = EntityType.company, EntityId = companyLong.Company.Id };
                    }
                    companyLong.IMAccount.Twitter = importedCompany.Twitter;
                }

                if (companyLong.Extension == null)
                {
                    companyLong.Extension = new CompanyExtension { Id = companyLong.Company.Id, IsRemoved = false };
                }
                SetCompanyMetaData(ref companyLong, importedContact);

                Shared.CompanyDB.Update(Logger, companyLong);
            }
            catch (Exception exception)
            {
                ReportImportError(errors, importedContact, exception);
            }
        }

        /// <summary>
        /// Splits each imported category field into unique names and trims each one. It reuses the
        /// first stored category with that name, or creates one under the category root owned by
        /// the logged-in user. It links the category to the entity when the link option allows, and
        /// records its id in categories. An exception stops the remaining names for this entity and
        /// is only logged.
        /// </summary>
        private static void InsertEntityCategories(IEnumerable<ImportCategory> importedCategories, ContactLinkOption linkOption, EntityType entityType, Guid entityId, ref Dictionary<Guid, Guid> categories)
        {
            try
            {
                using (var executionTime = new MeasureExecutionTime("Importer.Insert.Categories"))
                {
                    foreach (ImportCategory importedCategory in importedCategories)
                    {
                        if (!string.IsNullOrEmpty(importedCategory.Category))
                        {
                            // Example: a field holding "Red;Blue", then CRLF, then "Red" yields
                            // Red and Blue once each.
                            foreach (string categoryName in CollectUniqueCategories(importedCategory.Category))
                            {
                                Guid categoryId;
                                string name = categoryName.Trim();
                                // Looked up by the trimmed name, so " Red" and "Red" from the
                                // split both resolve to one category.
                                IList<IEntityItem> categoryItems = Shared.CommonDB.GetEntityItemsFromName(EntityType.category, name, false);
                                //create a new category
                                if (categoryItems.Count == 0)
                                {
                                    // The root is fetched again for each new category, and the new
                                    // category is created as a direct child of it.
                                    Category category = new Category { ParentId = Shared.CategoryDB.GetCategoryRoot().CategoryId, Name = name };
                                    category.OwnerId = Global.LoginUserId;
                                    CategoryLong categoryLong = new CategoryLong { Category = category, OwnerEntity = new Entity(EntityType.user, Global.LoginUserId) };
                                    using (var executionTime2 = new MeasureExecutionTime("Importer.Insert.Category"))
                                    {
                                        categoryId = Shared.CategoryDB.Insert(Logger, categoryLong);
                                    }
                                }
                                else
                                {
                                    categoryId = categoryItems[0].Id;
                                }
                                //insert relationship
                                using (var executionTime2 = new MeasureExecutionTime("Importer.Insert.CategoryRelation"))
                                {
                                    // Contacts are linked only when linkOption has the Contact
                                    // flag, companies only with the Company flag, and projects
                                    // regardless of the option. Example: with linkOption holding
                                    // only Contact, a company's categories are still found or
                                    // created and recorded, but not related to the company.
                                    if ((((entityType == EntityType.contact && ((linkOption & ContactLinkOption.Contact) > 0))
                                        || (entityType == EntityType.company) && ((linkOption & ContactLinkOption.Company) > 0))
                                        || entityType == EntityType.project
                                        ))
                                    {
                                        EntityRelationItem entityRelationItem = new EntityRelationItem(EntityType.category, categoryId, entityType, entityId, EntityRelationType.NONE);
                                        if (!Shared.EntityRelationDB.Contains(entityRelationItem))
                                        {
                                            Shared.EntityRelationDB.Insert(Logger, entityRelationItem);
                                        }
                                    }
                                }

                                //keep track of the categories for deletion
                                if (categoryId != Guid.Empty && !categories.ContainsKey(categoryId))
                                {
                                    // Guid.Empty is kept out. The dictionary works as a set, with
                                    // each id as both key and value, and it also gains categories
                                    // that were not linked.
                                    categories.Add(categoryId, categoryId);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logged and not added to errors, so failures in this loop never reach the catch
                // blocks of PopulateCategory or PopulateProjectCategory.
                Logger.LogError(exception, "InsertRelation");
            }
        }

        /// <summary>
        /// Company overload of PopulateCategory. Its parameter order (id, link option, row) is the
        /// reverse of the contact overload's (id, row, link option), and that order is what selects
        /// between them. System companies get no category links.
        /// </summary>
        private static void PopulateCategory(Guid companyId, ContactLinkOption o, ImportedContact importedContact, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            try
            {

                var company = Shared.CompanyDB.CompanyFromCompanyId(companyId);
                if (company.IfSystem)
                {
                    //don't create relationship for the system items
                    return;
                }

                InsertEntityCategories(importedContact.Categories, o, EntityType.company, companyId, ref categories);
            }
            catch (Exception exception)
            {
                ReportImportError(errors, importedContact, exception);
            }
        }

        /// <summary>
        /// Merges the row additively into a stored company. It adds the imported email unless it
        /// already belongs to this company, and appends post addresses and phones not already
        /// present, keeping or setting one default for each. It appends the comment, sets IM fields
        /// and homepage only when given, and fills only empty metadata. It runs only under Merge,
        /// once per company per run.
        /// </summary>
        private static void MergeCompany(Guid companyId, ImportedContact importedContact, ImportCompany importedCompany, ref List<string> errors)
        {
            try
            {
                CompanyLong companyLong = Shared.CompanyDB.Read(companyId);

                PhoneNumber[] phoneNumbers = importedContact.GetPhoneNumbers();
                PostAddress[] postAddresses = importedContact.GetPostAddresses();

                if (!string.IsNullOrEmpty(importedCompany.EmailAddress))
                {
                    // Looks up which entity owns this address for the logged-in user. Example: an
                    // address held by nobody, or by another entity, is added to the company; one
                    // already on this company is skipped.
                    Entity entity = Shared.CommonDB.GetEntityFromEmailAddress(Global.LoginUserId, importedCompany.EmailAddress);
                    if (entity == null || entity.Id != companyLong.Company.Id)  // if emailaddress is not associated with an existing contact or this contact
                    {
                        EmailAddress emailAddress = new EmailAddress();
                        String defaultEmailLabel = LanguageService.GetString("_TXT_EMAIL").ToLower();
                        emailAddress.Email = importedCompany.EmailAddress;
                        emailAddress.Label = defaultEmailLabel;
                        // The new address becomes the default only when the company had no emails;
                        // otherwise the stored default stays.
                        if (companyLong.EmailAddresses.Count == 0)
                        {
                            emailAddress.IsDefault = true;
                        }
                        var emailAddresses = new List<EmailAddress>(companyLong.EmailAddresses) { emailAddress };
                        companyLong.EmailAddresses = emailAddresses.ToArray();
                    }
                }

                if (companyLong.PostAddresses == null)
                {
                    companyLong.PostAddresses = new List<PostAddress>();
                }
                // An imported post address counts as already present when its ToString text
                // matches that of a stored one through EqualsInvariant, and is then not appended.
                foreach (var importedPostaddress in postAddresses)
                {
                    //add postaddress only when there are new values - should check both the label and the address itself
                    if (!companyLong.PostAddresses.Any(e => e.ToString().EqualsInvariant(importedPostaddress.ToString())))
                    {
                        companyLong.PostAddresses.Add(importedPostaddress);
                    }
                }

                // A default is given to the first entry only when none is flagged, so a stored
                // default survives the merge.
                if (companyLong.PostAddresses.Count > 0)
                {
                    //only one Default
                    if (!companyLong.PostAddresses.Any(x => x.IsDefault))
                    {
                        companyLong.PostAddresses[0].IsDefault = true;
                    }
                }



                if (companyLong.PhoneNumbers == null)
                {
                    companyLong.PhoneNumbers = new List<PhoneNumber>();
                }

                // Phone numbers are compared by FullNumber alone, so the same number under a
                // different label is not added again.
                foreach (PhoneNumber importedPhonenumber in phoneNumbers)
                {
                    //add phonenumber only when there are new values - should check both the label and the Phonenumber itself
                    if (!companyLong.PhoneNumbers.Any(e => e.FullNumber.EqualsInvariant(importedPhonenumber.FullNumber)))
                    {
                        companyLong.PhoneNumbers.Add(importedPhonenumber);
                    }
                }

                if (companyLong.PhoneNumbers.Count > 0)
                {
                    //only one Default
                    if (!companyLong.PhoneNumbers.Any(x => x.IsDefault))
                    {
                        companyLong.PhoneNumbers[0].IsDefault = true;
                    }
                }

                if (!string.IsNullOrEmpty(importedCompany.Comment))
                {
                    // Appended after a CRLF even when the stored comment equals the import.
                    // Example: stored "A" and imported "B" give "A", CRLF, "B". A null stored
                    // comment gives CRLF followed by "B", because null concatenates as empty.
                    companyLong.Company.Comment += "\r\n" + importedCompany.Comment;
                }

                if (!string.IsNullOrEmpty(importedCompany.Facebook))
                {
                    if (companyLong.IMAccount == null)
                    {
                        companyLong.IMAccount = new IMAccount { EntityType = EntityType.company, EntityId = companyLong.Company.Id };
                    }
                    companyLong.IMAccount.Facebook = importedCompany.Facebook;
                }

                if (!string.IsNullOrEmpty(importedCompany.LinkedIn))
                {
                    if (companyLong.IMAccount == null)
                    {
                        companyLong.IMAccount = new IMAccount { EntityType = EntityType.company, EntityId = companyLong.Company.Id };
                    }
                    companyLong.IMAccount.LinkedIn = importedCompany.LinkedIn;
                }


                if (!string.IsNullOrEmpty(importedCompany.Twitter))
                {
                    if (companyLong.IMAccount == null)
                    {
                        companyLong.IMAccount = new IMAccount { EntityType = EntityType.company, EntityId = companyLong.Company.Id };
                    }
                    companyLong.IMAccount.Twitter = importedCompany.Twitter;
                }

                // Homepage changes only when a web page is given, while UpdateCompany always
                // assigns it.
                if (!string.IsNullOrEmpty(importedCompany.WebPage))
                {
                    companyLong.Company.Homepage = importedCompany.WebPage;
                }

                // SetEmptyCompanyMetaData re-reads the stored extension and fills only the columns
                // that are empty there.
                SetEmptyCompanyMetaData(ref companyLong, importedContact);

                Shared.CompanyDB.Update(Logger, companyLong);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "MergeCompany");
                ReportImportError(errors, importedContact, exception);
            }
        }

        /// <summary>
        /// Merges the current DB contact information with the imported contact information
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="importedContact">Contact information</param>
        /// <param name="importParam">Import parameters</param>
        public static void MergeContact(Guid contactId, ImportedContact importedContact, ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {

            try
            {
                // Reads the stored contact, folds the row in additively, writes it back with a
                // single Update, then links categories.
                ContactLong contactLong = Shared.ContactDB.Read(contactId);

                // Stored addresses are all kept. Each imported address is appended unless a stored
                // one matches it exactly, with case-sensitive string equality.
                List<EmailAddress> emailAddresses = new List<EmailAddress>();
                emailAddresses.AddRange(contactLong.EmailAddresses);
                EmailAddress[] newEmailAddresses = importedContact.GetEmailAddresses();
                if (newEmailAddresses.Length > 0)
                {
                    bool defaultEmailExists = false;
                    foreach (EmailAddress email in newEmailAddresses)
                    {
                        bool exists = false;
                        // The default flag is picked up while scanning the stored addresses, and
                        // the scan stops at the first match, so a stored default after the
                        // matching address is not seen in that pass.
                        foreach (EmailAddress address in contactLong.EmailAddresses)
                        {
                            if (address.IsDefault)
                            {
                                defaultEmailExists = true;
                            }
                            if (address.Email == email.Email)
                            {
                                exists = true;
                                break;
                            }
                        }
                        if (!exists)
                        {
                            emailAddresses.Add(email);
                            // With no stored default seen, index 0 is flagged after each add: the
                            // first stored address if there is one, else the first imported one.
                            // Example: stored [x, not default] with imported [y] makes x the
                            // default; nothing stored with imported [y, z] makes y the default.
                            if (!defaultEmailExists && emailAddresses.Count > 0)
                            {
                                emailAddresses[0].IsDefault = true;
                            }
                        }
                    }
                }
                contactLong.EmailAddresses = emailAddresses.ToArray();

                PostAddress[] postAddresses = importedContact.GetPostAddresses();
                if (contactLong.PostAddresses == null)
                {
                    contactLong.PostAddresses = new List<PostAddress>();
                }
                // Post addresses and phones below are deduplicated as in MergeCompany: by ToString
                // text and by FullNumber, each compared through EqualsInvariant.
                foreach (var importedPostaddress in postAddresses)
                {
                    //add postaddress only when there are new values - should check both the label and the address itself
                    if (!contactLong.PostAddresses.Any(e => e.ToString().EqualsInvariant(importedPostaddress.ToString())))
                    {
                        contactLong.PostAddresses.Add(importedPostaddress);
                    }
                }

                if (contactLong.PostAddresses.Count > 0)
                {
                    //only one Default
                    if (!contactLong.PostAddresses.Any(x => x.IsDefault))
                    {
                        contactLong.PostAddresses[0].IsDefault = true;
                    }
                }

                PhoneNumber[] phoneNumbers = importedContact.GetPhoneNumbers();

                if (contactLong.PhoneNumbers == null)
                {
                    contactLong.PhoneNumbers = new List<PhoneNumber>();
                }

                foreach (PhoneNumber importedPhonenumber in phoneNumbers)
                {
                    //add phonenumber only when there are new values - should check both the label and the Phonenumber itself
                    if (!contactLong.PhoneNumbers.Any(e => e.FullNumber.EqualsInvariant(importedPhonenumber.FullNumber)))
                    {
                        contactLong.PhoneNumbers.Add(importedPhonenumber);
                    }
                }

                if (contactLong.PhoneNumbers.Count > 0)
                {
                    //only one Default
                    if (!contactLong.PhoneNumbers.Any(x => x.IsDefault))
                    {
                        contactLong.PhoneNumbers[0].IsDefault = true;
                    }
                }


                // An imported comment identical to the stored one is ignored, a different one is
                // appended after a CRLF, and an empty stored comment is simply replaced. Example:
                // stored "A" with import "A" stays "A"; with import "B" it becomes "A", CRLF, "B".
                if (!string.IsNullOrEmpty(importedContact.Comment))
                {
                    if (!string.IsNullOrEmpty(contactLong.Contact.Comment))
                    {
                        if (contactLong.Contact.Comment != importedContact.Comment)
                            contactLong.Contact.Comment = contactLong.Contact.Comment + "\r\n" + importedContact.Comment;
                    }
                    else
                    {
                        contactLong.Contact.Comment = importedContact.Comment;
                    }
                }

                // A birthday is filled in only when the stored one is at or below
                // SqlDateTime.MinValue, which counts as unset here, and the imported one lies
                // above it. A real stored birthday is kept.
                if (contactLong.Contact.Birthday <= SqlDateTime.MinValue.Value)
                    if (importedContact.Birthday != null && importedContact.Birthday > SqlDateTime.MinValue.Value)
                        contactLong.Contact.Birthday = importedContact.Birthday.Value;

                // IM fields overwrite stored values only when the import has them; fields the
                // import lacks keep their stored value.
                if (!string.IsNullOrEmpty(importedContact.Skype))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.Skype = importedContact.Skype;
                }

                if (!string.IsNullOrEmpty(importedContact.Facebook))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.Facebook = importedContact.Facebook;
                }

                if (!string.IsNullOrEmpty(importedContact.LinkedIn))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.LinkedIn = importedContact.LinkedIn;
                }


                if (!string.IsNullOrEmpty(importedContact.Twitter))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.Twitter = importedContact.Twitter;
                }

                // Metadata is filled only where the stored value is empty, while UpdateContact
                // overwrites it.
                SetEmptyContactMetaData(ref contactLong, importedContact);

                Shared.ContactDB.Update(Logger, contactLong);

                // Categories are linked after the Update; system contacts are skipped inside
                // PopulateCategory.
                PopulateCategory(contactId, importedContact, importParam.LinkOption, ref categories, ref errors);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "MergeContact");
                ReportImportError(errors, importedContact, exception);
            }
        }

        /// <summary>
        /// Updates the current DB contact information with the imported contact information
        /// </summary>
        /// <param name="contactId"></param>
        /// <param name="importedContact">Contact information</param>
        /// <param name="importParam">Import parameters</param>
        public static void UpdateContact(Guid contactId, ImportedContact importedContact, ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            try
            {
                // Writes the row over the stored contact. Text fields change only when the import
                // has them, the birthday only when it lies above SqlDateTime.MinValue, and emails
                // only when any are given. Phones, post addresses, business cards and metadata are
                // replaced outright.
                ContactLong contactLong = Shared.ContactDB.Read(contactId);

                if (!string.IsNullOrEmpty(importedContact.FirstName))
                {
                    contactLong.Contact.FirstName = importedContact.FirstName;
                }
                if (!string.IsNullOrEmpty(importedContact.LastName))
                {
                    contactLong.Contact.LastName = importedContact.LastName;
                }
                if (!string.IsNullOrEmpty(importedContact.MiddleName))
                {
                    contactLong.Contact.MiddleName = importedContact.MiddleName;
                }
                if (!string.IsNullOrEmpty(importedContact.JobTitle))
                {
                    contactLong.Contact.JobTitle = importedContact.JobTitle;
                }
                if (!string.IsNullOrEmpty(importedContact.Title))
                {
                    // The import's Title is stored as the contact's Prefix, the same mapping
                    // InsertNewContact uses.
                    contactLong.Contact.Prefix = importedContact.Title;
                }
                if (!string.IsNullOrEmpty(importedContact.WebPage))
                {
                    contactLong.Contact.Homepage = importedContact.WebPage;
                }
                if (!string.IsNullOrEmpty(importedContact.Comment))
                {
                    contactLong.Contact.Comment = importedContact.Comment;
                }

                if (importedContact.Birthday != null && importedContact.Birthday > SqlDateTime.MinValue.Value)
                    contactLong.Contact.Birthday = importedContact.Birthday.Value;

                if (!string.IsNullOrEmpty(importedContact.Skype))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.Skype = importedContact.Skype;
                }

                if (!string.IsNullOrEmpty(importedContact.Facebook))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.Facebook = importedContact.Facebook;
                }

                if (!string.IsNullOrEmpty(importedContact.LinkedIn))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.LinkedIn = importedContact.LinkedIn;
                }


                if (!string.IsNullOrEmpty(importedContact.Twitter))
                {
                    if (contactLong.IMAccount == null)
                    {
                        contactLong.IMAccount = new IMAccount { EntityType = EntityType.contact, EntityId = contactLong.Contact.Id };
                    }
                    contactLong.IMAccount.Twitter = importedContact.Twitter;
                }

                EmailAddress[] emailAddresses = importedContact.GetEmailAddresses();
                // Emails are replaced only when the import has some. The first becomes the
                // default, and the others keep their flags.
                if (emailAddresses != null && emailAddresses.Length > 0)
                {
                    contactLong.EmailAddresses = emailAddresses;
                    contactLong.EmailAddresses[0].IsDefault = true;
                }
                // Phones and post addresses are replaced without a presence check, so a row
                // without them clears the stored lists.
                contactLong.PhoneNumbers = importedContact.GetPhoneNumbers();
                if (contactLong.PhoneNumbers.Count > 0)
                {
                    contactLong.PhoneNumbers[0].IsDefault = true;
                }
                contactLong.PostAddresses = importedContact.GetPostAddresses();
                if (contactLong.PostAddresses.Count > 0)
                {
                    contactLong.PostAddresses[0].IsDefault = true;
                }
                // Business cards are reset to an empty array on every update.
                contactLong.BusinessCards = new BusinessCardLong[] { };
                if (contactLong.Extension == null)
                {
                    contactLong.Extension = new ContactExtension { Id = contactLong.Contact.Id, IsRemoved = false };
                }
                // SetContactMetaData overwrites every metadata column the import supplies,
                // whatever is stored.
                SetContactMetaData(ref contactLong, importedContact);

                Shared.ContactDB.Update(Logger, contactLong);

                PopulateCategory(contactId, importedContact, importParam.LinkOption, ref categories, ref errors);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "UpdateContact");
                ReportImportError(errors, importedContact, exception);
            }
        }

        /// <summary>
        /// Inserts a new contact to the database
        /// </summary>
        /// <param name="importedContact"></param>
        /// <param name="importParam"></param>
        /// <returns></returns>
        public static Guid InsertNewContact(ImportedContact importedContact, ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            // Builds a ContactLong from the row, inserts it and, when an id comes back, links its
            // categories. Any exception is reported against the row and gives Guid.Empty.
            using (var executionTime = new MeasureExecutionTime("Importer.Insert.InsertNewContact"))
            {
                try
                {
                    // Owned by the logged-in user through OwnerEntity and, below, Contact.OwnerId,
                    // with no business entities.
                    ContactLong contactLong = new ContactLong { Contact = new PELDEBEX.ServerCluster.Entity.Contact(), OwnerEntity = new Entity(EntityType.user, Global.LoginUserId), BusinessEntities = Array.Empty<Entity>() };
                    contactLong.Contact.FirstName = importedContact.FirstName;
                    contactLong.Contact.LastName = importedContact.LastName;
                    contactLong.Contact.MiddleName = importedContact.MiddleName;
                    contactLong.Contact.JobTitle = importedContact.JobTitle;
                    contactLong.Contact.Prefix = importedContact.Title;
                    contactLong.Contact.Homepage = importedContact.WebPage;
                    contactLong.Contact.Comment = importedContact.Comment;

                    // Dates at or below SqlDateTime.MinValue are not copied, which leaves Birthday
                    // at the new Contact's default.
                    if (importedContact.Birthday != null && importedContact.Birthday > SqlDateTime.MinValue.Value)
                        contactLong.Contact.Birthday = importedContact.Birthday.Value;

                    // The IM account is created only when at least one of the four fields is
                    // given, and missing ones are stored as empty strings.
                    if (!string.IsNullOrEmpty(importedContact.Skype) || !string.IsNullOrEmpty(importedContact.Facebook)
                        || !string.IsNullOrEmpty(importedContact.LinkedIn) || !string.IsNullOrEmpty(importedContact.Twitter))
                    {
                        contactLong.IMAccount = new IMAccount
                        {
                            EntityId = contactLong.Contact.Id,
                            EntityType = EntityType.contact,
                            Skype = string.IsNullOrEmpty(importedContact.Skype) ? string.Empty : importedContact.Skype,
                            Facebook = string.IsNullOrEmpty(importedContact.Facebook) ? string.Empty : importedContact.Facebook,
                            LinkedIn = string.IsNullOrEmpty(importedContact.LinkedIn) ? string.Empty : importedContact.LinkedIn,
                            Twitter = string.IsNullOrEmpty(importedContact.Twitter) ? string.Empty : importedContact.Twitter
                        };
                    }

                    contactLong.Contact.OwnerId = Global.LoginUserId;
                    // GetEmailAddresses, GetPhoneNumbers and GetPostAddresses must return non-null
                    // collections here, as Count is read straight away. The first entry of each
                    // becomes the default.
                    contactLong.EmailAddresses = importedContact.GetEmailAddresses();
                    if (contactLong.EmailAddresses.Count > 0)
                    {
                        contactLong.EmailAddresses[0].IsDefault = true;
                    }
                    contactLong.PhoneNumbers = importedContact.GetPhoneNumbers();
                    if (contactLong.PhoneNumbers.Count > 0)
                    {
                        contactLong.PhoneNumbers[0].IsDefault = true;
                    }
                    contactLong.PostAddresses = importedContact.GetPostAddresses();
                    if (contactLong.PostAddresses.Count > 0)
                    {
                        contactLong.PostAddresses[0].IsDefault = true;
                    }
                    contactLong.BusinessCards = new BusinessCardLong[] { };
                    if (contactLong.Extension == null)
                    {
                        contactLong.Extension = new ContactExtension { Id = contactLong.Contact.Id, IsRemoved = false };
                    }
                    SetContactMetaData(ref contactLong, importedContact);

                    Guid contactId = Shared.ContactDB.Insert(Logger, contactLong);
                    // An insert that yields Guid.Empty returns it without linking categories and
                    // without adding to errors.
                    if (contactId == Guid.Empty)
                    {
                        return contactId;
                    }

                    PopulateCategory(contactId, importedContact, importParam.LinkOption, ref categories, ref errors);
                    return contactId;
                }
                catch (Exception exception)
                {
                    Logger.LogError(exception, "InsertNewContact");
                    ReportImportError(errors, importedContact, exception);
                    return Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Overwrites contact metadata. For each contact meta field definition, it scans the row's
        /// metadata for columns of the same name and converts each value through
        /// CustomFieldsHelper. Non-null results are stored in Extension.Extensions under that
        /// column name. Extension must be set first, and callers create it when missing. An
        /// exception stops the remaining fields and is only logged.
        /// </summary>
        private static void SetContactMetaData(ref ContactLong contact, ImportedContact importedContact)
        {
            try
            {
                foreach (ContactMeta contactMetaField in CustomFieldsHelper<ImportedContact>.ContactMetaFields)
                {
                    foreach (KeyValuePair<MetaColumn, object> metaDataField in importedContact.MetaData)
                    {
                        if (contactMetaField.Name != metaDataField.Key.ColumnName)
                            continue;

                        // A null conversion result leaves the stored value unchanged.
                        object metaFieldValue = CustomFieldsHelper<ImportedContact>.Convert(metaDataField.Key.ColumnName, metaDataField.Value);
                        if (metaFieldValue != null)
                        {
                            contact.Extension.Extensions[metaDataField.Key.ColumnName] = metaFieldValue;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SetContactMetaData");
            }

        }

        /// <summary>
        /// Only sets the value, past this point, if the contactLong value is null OR empty
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="importedContact"></param>
        private static void SetEmptyContactMetaData(ref ContactLong contact, ImportedContact importedContact)
        {
            try
            {
                // Matches and converts like SetContactMetaData, but writes a value only where the
                // stored one counts as empty; MergeContact uses this to keep existing data.
                foreach (ContactMeta contactMetaField in CustomFieldsHelper<ImportedContact>.ContactMetaFields)
                {
                    foreach (KeyValuePair<MetaColumn, object> metaDataField in importedContact.MetaData)
                    {
                        if (contactMetaField.Name != metaDataField.Key.ColumnName)
                            continue;

                        object metaFieldValue = CustomFieldsHelper<ImportedContact>.Convert(metaDataField.Key.ColumnName, metaDataField.Value);
                        if (metaFieldValue != null)
                        {
                            //check to see if we have a value for it already:
                            object fieldValue = contact.Extension.Extensions[metaDataField.Key.ColumnName];
                            // A null stored value always counts as empty. For Varchar and Text
                            // fields, whitespace-only text also counts. Any other non-null value
                            // is kept. Example: stored "  " in a text field is replaced; a stored
                            // 0 in a numeric field is kept.
                            bool fieldIsEmpty = false;

                            if (fieldValue == null)
                            {
                                fieldIsEmpty = true;
                            }

                            else if (contactMetaField.DataType == DataType.Varchar || contactMetaField.DataType == DataType.Text)
                            {
                                fieldIsEmpty = string.IsNullOrWhiteSpace(fieldValue.ToString());
                            }

                            if (fieldIsEmpty)
                            {
                                contact.Extension.Extensions[metaDataField.Key.ColumnName] = metaFieldValue;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SetContactMetaData");
            }

        }

        /// <summary>
        /// Company counterpart of SetContactMetaData: every company meta column the import supplies
        /// with a non-null converted value overwrites the stored one. The caller must set Extension
        /// first.
        /// </summary>
        private static void SetCompanyMetaData(ref CompanyLong company, ImportedContact importedContact)
        {
            try
            {
                foreach (CompanyMeta companyMetaField in CustomFieldsHelper<ImportedContact>.CompanyMetaFields)
                {
                    foreach (KeyValuePair<MetaColumn, object> metaDataField in importedContact.MetaData)
                    {
                        if (companyMetaField.Name != metaDataField.Key.ColumnName)
                            continue;

                        object metaFieldValue = CustomFieldsHelper<ImportedContact>.Convert(metaDataField.Key.ColumnName, metaDataField.Value);
                        if (metaFieldValue != null)
                        {
                            company.Extension.Extensions[metaDataField.Key.ColumnName] = metaFieldValue;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SetCompanyMetaData");
            }

        }

        /// <summary>
        /// Only sets the value if the exisiting value is empty/null
        /// </summary>
        /// <param name="company"></param>
        /// <param name="importedContact"></param>
        private static void SetEmptyCompanyMetaData(ref CompanyLong company, ImportedContact importedContact)
        {
            try
            {
                IList<CompanyMeta> companyMetaFields = CustomFieldsHelper<ImportedContact>.CompanyMetaFields;

                // This re-reads the stored company and replaces company.Extension with the stored
                // extension. When the read gives none, it uses a new extension holding only the
                // Id. Emptiness is tested after that, so changes made in memory to the extension
                // before this call are discarded.
                CompanyLong storedCompany = Shared.CompanyDB.Read(company.Company.Id);
                company.Extension = storedCompany?.Extension ?? new CompanyExtension { Id = company.Company.Id };

                foreach (CompanyMeta companyMetaField in companyMetaFields)
                {
                    foreach (KeyValuePair<MetaColumn, object> metaDataField in importedContact.MetaData)
                    {
                        if (companyMetaField.Name != metaDataField.Key.ColumnName)
                            continue;

                        object metaFieldValue = CustomFieldsHelper<ImportedContact>.Convert(metaDataField.Key.ColumnName, metaDataField.Value);
                        if (metaFieldValue != null)
                        {
                            //check to see if we have a value for it already:
                            object fieldValue = company.Extension.Extensions[metaDataField.Key.ColumnName];
                            // Emptiness follows the same rule as the contact version: null, or
                            // whitespace-only text in Varchar and Text fields.
                            bool fieldIsEmpty = false;

                            if (fieldValue == null)
                            {
                                fieldIsEmpty = true;
                            }

                            else if (companyMetaField.DataType == DataType.Varchar || companyMetaField.DataType == DataType.Text)
                            {
                                fieldIsEmpty = string.IsNullOrWhiteSpace(fieldValue.ToString());
                            }

                            if (fieldIsEmpty)
                            {
                                company.Extension.Extensions[metaDataField.Key.ColumnName] = metaFieldValue;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SetEmptyCompanyMetaData");
            }

        }

        /// <summary>
        /// Contact overload of PopulateCategory: the row comes before the link option. Failures are
        /// logged and reported against the row.
        /// </summary>
        private static void PopulateCategory(Guid contactId, ImportedContact importedContact, ContactLinkOption o, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            try
            {
                var contact = Shared.ContactDB.ContactFromContactId(contactId);
                if (contact.IfSystem)
                {
                    //don't create relationship for the system items
                    return;
                }

                InsertEntityCategories(importedContact.Categories, o, EntityType.contact, contactId, ref categories);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "PopulateCategory");
                ReportImportError(errors, importedContact, exception);
            }
        }

        /// <summary>
        /// Matches projects by exact name through ProjectDB.ProjectFromName. A stored project is
        /// overwritten under both Merge and Update and left alone under Keep; otherwise a new one
        /// is built and inserted. Categories are linked afterwards for new and existing projects
        /// alike.
        /// </summary>
        internal static Guid InsertProject(ImportedProject importedProject, ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            Guid retVal = Guid.Empty;

            try
            {
                using (var executionTime = new MeasureExecutionTime("Importer.Insert.CheckProjectExist"))
                {
                    string projectName = importedProject.Name;
                    // A row without a name returns Guid.Empty without being reported to errors.
                    if (string.IsNullOrEmpty(projectName))
                    {
                        return Guid.Empty;
                    }

                    retVal = SearchProjectName(projectName);

                    if (retVal != Guid.Empty)
                    {
                        using (var executionTime2 = new MeasureExecutionTime(string.Format("Importer.Insert.AlreadyExists projectId {0}", retVal)))
                        {
                            //project exists already
                            switch (importParam.ImportOption)
                            {
                                // Projects have no additive merge, so Merge shares UpdateProject's
                                // overwrite.
                                case ContactImportOption.Merge:
                                case ContactImportOption.Update:
                                    UpdateProject(retVal, importedProject, importParam, ref errors);
                                    break;
                                case ContactImportOption.Keep:
                                    //Do nothing
                                    break;
                            }
                        }
                    }
                    else
                    {
                        ProjectLong newProject = new ProjectLong { Project = new Project(), OwnerEntity = new Entity(EntityType.user, Global.LoginUserId), BusinessEntities = new Entity[] { } };
                        newProject.Project.Name = projectName;
                        newProject.Project.TicketId = "";
                        newProject.Project.Comment = importedProject.Description;
                        // Percent complete is clamped only from below. Example: -5 becomes 0,
                        // while 150 stays 150.
                        newProject.Project.PercentComplete = Math.Max(0, importedProject.PercentComplete);
                        newProject.Project.StartDate = importedProject.StartDate;
                        newProject.Project.DueDate = importedProject.DueDate;
                        // Priority, status and type names are resolved against the Init caches; a
                        // name with no match gives Guid.Empty.
                        newProject.Project.Priority = GetProjectPropertyId(ProjectPropertyType.Priority, importedProject.Priority);
                        newProject.Project.Status = GetProjectPropertyId(ProjectPropertyType.Status, importedProject.Status);
                        newProject.Project.TypeId = GetProjectTypeId(importedProject.Type);
                        newProject.Project.AllowEditStatus = importParam.AllowEditStatus;
                        newProject.Project.AllowEditPercentComplete = importParam.AllowEditPercentComplete;
                        newProject.Project.AllowEditAll = importParam.AllowEditAll;
                        newProject.Project.AllowItemPanels = importParam.AllowItemPanels;
                        newProject.Project.OwnerId = Global.LoginUserId;
                        if (newProject.Extension == null)
                        {
                            newProject.Extension = new ProjectExtension { Id = newProject.Project.Id, IsRemoved = false };
                        }
                        SetProjectMetaData(ref newProject, importedProject);

                        // Insert returns the stored ProjectLong. A null result leaves retVal at
                        // Guid.Empty and skips categories.
                        ProjectLong projectLong = Shared.ProjectDB.Insert(Logger, newProject);

                        if (projectLong != null)
                            retVal = projectLong.Project.Id;
                    }

                    if (retVal != Guid.Empty)
                    {
                        // ContactLinkOption.Both is passed here, though InsertEntityCategories
                        // links projects whatever the option.
                        PopulateProjectCategory(retVal, ContactLinkOption.Both, importedProject, ref categories, ref errors);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "InsertProject");
                ReportProjectImportError(errors, importedProject, exception);
            }

            return retVal;
        }


        /// <summary>
        /// Linear scan of the cached properties that returns the first one whose name matches,
        /// ignoring case, and whose PropertyType is the one asked for. Example: "high" matches a
        /// priority named High but not a status named High. No match gives Guid.Empty.
        /// </summary>
        private static Guid GetProjectPropertyId(ProjectPropertyType projectPropertyType, string name)
        {
            foreach (var pair in ProjectPropertyDict)
            {
                if (string.Compare(pair.Value.Name, name, StringComparison.OrdinalIgnoreCase) == 0 && pair.Value.PropertyType == projectPropertyType)
                {
                    return pair.Value.Id;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// First cached project type whose name matches, ignoring case, or Guid.Empty when none
        /// does.
        /// </summary>
        private static Guid GetProjectTypeId(string name)
        {
            foreach (var projecttype in ProjectTypes)
            {
                if (string.Compare(projecttype.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return projecttype.Id;
                }
            }

            return Guid.Empty;
        }
        /// <summary>
        /// There is no system-item check here, as there is for contacts and companies.
        /// InsertEntityCategories catches its own failures, so this catch sees only exceptions
        /// thrown outside that method's try.
        /// </summary>
        private static void PopulateProjectCategory(Guid projectId, ContactLinkOption o, ImportedProject importedProject, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            try
            {
                InsertEntityCategories(importedProject.Categories, o, EntityType.project, projectId, ref categories);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "PopulateProjectCategory");
                ReportProjectImportError(errors, importedProject, exception);
            }
        }

        /// <summary>
        /// Overwrites project metadata like SetContactMetaData, with one difference. A converted
        /// DateTime equal to SqlDateTime.MinValue is not written, so such a date on the import
        /// leaves the stored value as it was.
        /// </summary>
        private static void SetProjectMetaData(ref ProjectLong project, ImportedProject importedProject)
        {
            try
            {
                foreach (ProjectMeta projectMetaField in CustomFieldsHelper<ImportedProject>.ProjectMetaFields)
                {
                    foreach (KeyValuePair<MetaColumn, object> metaDataField in importedProject.MetaData)
                    {
                        if (projectMetaField.Name != metaDataField.Key.ColumnName)
                            continue;

                        object metaFieldValue = CustomFieldsHelper<ImportedProject>.Convert(metaDataField.Key.ColumnName, metaDataField.Value);
                        if (metaFieldValue != null)
                        {
                            if (metaFieldValue is DateTime)
                            {
                                // The boxed DateTime unboxes into DateTime? and is compared with
                                // SqlDateTime.MinValue as a DateTime.
                                DateTime? newValue = (DateTime?)metaFieldValue;
                                if (newValue != SqlTypes.SqlDateTime.MinValue.Value)
                                {
                                    project.Extension.Extensions[metaDataField.Key.ColumnName] = metaFieldValue;
                                }
                                continue;
                            }
                            project.Extension.Extensions[metaDataField.Key.ColumnName] = metaFieldValue;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SetProjectMetaData");
            }
        }

        /// <summary>
        /// Overwrites every project field from the row without emptiness checks. An empty
        /// description clears the stored one, and an unmatched status, priority or type becomes
        /// Guid.Empty. Merge reaches here too.
        /// </summary>
        private static void UpdateProject(Guid projectId, ImportedProject importedProject,ImportParam importParam, ref List<string> errors)
        {
            try
            {
                ProjectLong project = Shared.ProjectDB.Read(projectId);
                // A project that cannot be read is skipped without an error entry.
                if (project == null) return;

                project.Project.Comment = importedProject.Description;
                project.Project.PercentComplete = Math.Max(0, importedProject.PercentComplete);
                project.Project.StartDate = importedProject.StartDate;
                project.Project.DueDate = importedProject.DueDate;
                project.Project.Priority = GetProjectPropertyId(ProjectPropertyType.Priority, importedProject.Priority);
                project.Project.Status = GetProjectPropertyId(ProjectPropertyType.Status, importedProject.Status);
                project.Project.TypeId = GetProjectTypeId(importedProject.Type);
                project.Project.AllowEditStatus = importParam.AllowEditStatus;
                project.Project.AllowEditPercentComplete = importParam.AllowEditPercentComplete;
                project.Project.AllowEditAll = importParam.AllowEditAll;
                project.Project.AllowItemPanels = importParam.AllowItemPanels;

                if (project.Extension == null)
                {
                    project.Extension = new ProjectExtension { Id = project.Project.Id, IsRemoved = false };
                }
                SetProjectMetaData(ref project, importedProject);

                Shared.ProjectDB.Update(Logger, project);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "UpdateProject");
                ReportProjectImportError(errors, importedProject, exception);
            }
        }
        private static Guid SearchProjectName(string name)
        {
            return Shared.ProjectDB.ProjectFromName(name);
        }

        /// <summary>
        /// Tasks are matched by exact subject against the full public task list, which is loaded
        /// from the server on each call. Under Merge or Update, UpdateTask overwrites a match.
        /// Otherwise a new Task gets its status, priority and type resolved by name and is saved,
        /// and its id is found by reloading the list.
        /// </summary>
        internal static Guid InsertTask(ImportedTask importedTask, ImportParam importParam, ref List<string> errors)
        {
            Guid retVal = Guid.Empty;

            // Loaded before the try, so an exception from this call reaches the caller instead of
            // being reported against the row.
            IList<TaskListView> taskList = Client.Access.Proxy.ServerProvider.Server.TaskDB.LoadAllListView(EntityListViewScope.Public).Data;
            Task task = new Task();
            try
            {
                using (new MeasureExecutionTime("Importer.Insert.CheckTaskExist"))
                {
                    string subject = importedTask.Subject;
                    if (string.IsNullOrEmpty(subject))
                    {
                        return Guid.Empty;
                    }

                    retVal = SearchTaskSubject(taskList, subject);

                    if (retVal != Guid.Empty)
                    {
                        using (new MeasureExecutionTime($"Importer.Insert.AlreadyExists taskId {retVal}"))
                        {
                            //task exists already
                            switch (importParam.ImportOption)
                            {
                                case ContactImportOption.Merge:
                                case ContactImportOption.Update:
                                    UpdateTask(retVal, importedTask, taskList, errors);
                                    break;
                                case ContactImportOption.Keep:
                                    //Do nothing
                                    break;
                            }
                        }
                    }
                    else
                    {
                        task.OwnerId = Global.LoginUserId;
                        task.Subject = importedTask.Subject;
                        task.Description = importedTask.Description;
                        task.StartDate = importedTask.StartDate;
                        task.EndDate = importedTask.DueDate;
                        task.PercentComplete = Convert.ToDecimal(Math.Max(0, importedTask.PercentComplete));
                        // Starts with empty placeholders. Each loop below replaces one with the
                        // cached entry whose name matches, ignoring case; if several match, the
                        // last one wins.
                        task.Priority = new TaskPriority();
                        task.Type = new TaskType();
                        task.Status = new TaskStatus();
                        foreach(var status in TaskStatuses)
                        {
                            if (string.Compare(status.Name, importedTask.Status, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                task.Status = status;
                            }
                        }

                        foreach (var priority in TaskPriorities)
                        {
                            if (string.Compare(priority.Name, importedTask.Priority, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                task.Priority = priority;
                            }
                        }

                        foreach(var type in TaskTypes)
                        {
                            if (string.Compare(type.Name, importedTask.Type, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                task.Type = type;
                            }
                        }

                        // A placeholder still without a name means no match, and the IsDefault
                        // entry from TaskGlobal's lists is used instead of the Init caches.
                        // SingleOrDefault gives null when no entry is flagged and throws when
                        // several are, and the catch then reports the row.
                        if (task.Priority != null && string.IsNullOrEmpty(task.Priority.Name))
                        {
                            task.Priority = TaskGlobal.TaskPriorities.SingleOrDefault(x => x.IsDefault);
                        }

                        if (task.Status != null && string.IsNullOrEmpty(task.Status.Name))
                        {
                            task.Status = TaskGlobal.TaskStatuses.SingleOrDefault(x => x.IsDefault);
                        }

                        if (task.Type != null && string.IsNullOrEmpty(task.Type.Name))
                        {
                            task.Type = TaskGlobal.TaskTypes.SingleOrDefault(x => x.IsDefault);
                        }

                        Client.Access.Proxy.ServerProvider.Server.TaskDB.Save(task);
                        // The Save result is not used here. The new id is found by reloading the
                        // task list and taking the first task with the same subject.
                        retVal = SearchTaskSubject(Client.Access.Proxy.ServerProvider.Server.TaskDB.LoadAllListView(EntityListViewScope.Public).Data, subject);
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "InsertTask");
                ReportTaskImportError(errors, importedTask, exception);
            }

            return retVal;
        }


        /// <summary>
        /// Linear scan with case-sensitive ordinal equality, so "Call" does not match "call". The
        /// first match in list order wins, and no match gives Guid.Empty.
        /// </summary>
        private static Guid SearchTaskSubject(IList<TaskListView> taskList, string subject)
        {
            Guid id = Guid.Empty;
            try
            {
                foreach (var task in taskList)
                {
                    if (task.Subject == subject)
                        return task.Id;
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SearchTaskSubject", subject);
            }

            return id;
        }

        /// <summary>
        /// Overwrites a task's subject, description, dates, percent complete, priority, type and
        /// status. Names are matched through EqualsInvariant against the Init caches, with a
        /// fallback to the entry flagged IsDefault. A view of the updated entity is then appended
        /// to the passed list.
        /// </summary>
        private static void UpdateTask(Guid id, ImportedTask importedTask, IList<TaskListView> taskList, IList<string> errors)
        {
            try
            {
                var entity = Client.Access.Proxy.ServerProvider.Server.TaskDB.Get(id);

                entity.Subject = importedTask.Subject;
                entity.Description = importedTask.Description;
                entity.StartDate = importedTask.StartDate;
                entity.EndDate = importedTask.DueDate;
                entity.PercentComplete = Math.Max(0, importedTask.PercentComplete);

                // SingleOrDefault throws when two cached entries match the same name; the catch
                // then reports the row.
                entity.Priority = TaskPriorities.SingleOrDefault(x => x.Name.EqualsInvariant(importedTask.Priority));
                entity.Type = TaskTypes.SingleOrDefault(x => x.Name.EqualsInvariant(importedTask.Type));
                entity.Status = TaskStatuses.SingleOrDefault(x => x.Name.EqualsInvariant(importedTask.Status));

                if (entity.Priority == null)
                {
                    entity.Priority = TaskPriorities.SingleOrDefault(x => x.IsDefault);
                }

                if (entity.Status == null)
                {
                    entity.Status = TaskStatuses.SingleOrDefault(x => x.IsDefault);
                }

                if (entity.Type == null)
                {
                    entity.Type = TaskTypes.SingleOrDefault(x => x.IsDefault);
                }

                Client.Access.Proxy.ServerProvider.Server.TaskDB.Update(entity);

                taskList.Add(new TaskListView(entity));
            }
            catch (Exception e)
            {
                Logger.LogError(e, "UpdateTask");
                ReportTaskImportError(errors, importedTask, e);
            }
        }

        /// <summary>
        /// Splits on CRLF and semicolon, drops empty pieces, and removes exact duplicates by using
        /// the names as dictionary keys. Matching is case-sensitive and untrimmed, so "Red" and "
        /// red" both survive; the caller trims them later.
        /// </summary>
        private static IEnumerable<string> CollectUniqueCategories(string sCategories)
        {
            Logger.LogDebug("CollectUniqueCategories");
            var hashCategories = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(sCategories))
            {
                // A lone LF is not a separator, so names separated by bare line feeds stay
                // together in one entry.
                foreach (string categoryName in sCategories.Split(new[] { "\r\n", ";" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    hashCategories[categoryName] = categoryName;
                }
            }
            Logger.LogDebug("Returning from CollectUniqueCategories");
            return new List<string>(hashCategories.Keys);
        }

        /// <summary>
        /// InsertContact's Keep path calls this with a null exception, so only the row text is
        /// recorded.
        /// </summary>
        private static void ReportImportError(IList<string> errors, ImportedContact importedContact, Exception exception)
        {
            string error = importedContact.ReportError();
            HandleImportError(errors, error, exception);
        }
        private static void ReportProjectImportError(IList<string> errors, ImportedProject importedProject, Exception exception)
        {
            string error = importedProject.ReportError();
            HandleImportError(errors, error, exception);
        }

        private static void ReportTaskImportError(IList<string> errors, ImportedTask importedTask, Exception exception)
        {
            string error = importedTask.ReportError();
            HandleImportError(errors, error, exception);

        }

        /// <summary>
        /// Adds the row's error text to the list and logs it together with the exception, which may
        /// be null.
        /// </summary>
        private static void HandleImportError(IList<string> errors, string error, Exception exception)
        {
            if (errors == null)
                errors = new List<string>();
            errors.Add(error);
            Logger.LogError(exception, "HandleImportError {_0}", error);
        }
        #region Calendar Import

        /// <summary>
        /// Inserts one calendar event as a meeting owned by the logged-in user. A null row, a row
        /// without both subject and description, or one missing a start or end date returns false
        /// with no error entry. Insert failures are logged and reported, and also give false.
        /// </summary>
        internal static bool ImportCalendar(ImportedCalendarEvent calendarEvent, List<IEntityItem> itemRelations, ImportParam importParam, ref List<string> errors)
        {
            try
            {
                if (calendarEvent == null)
                    return false;
                if (string.IsNullOrEmpty(calendarEvent.Subject) && string.IsNullOrEmpty(calendarEvent.Description))
                    return false;

                // DateTime.MinValue on either end is taken as a missing date.
                if (calendarEvent.StartDate == DateTime.MinValue || calendarEvent.EndDate == DateTime.MinValue)
                    return false;

                var newCal = new CalendarLong
                {
                    Calendar = new PELDEBEX.ServerCluster.Calendar.Calendar()
                    {
                        CalendarType = PELDEBEX.ServerCluster.Calendar.CalendarType.Meeting,
                        IsPELDEBEXMeeting = true,
                        StartTime = calendarEvent.StartDate.ToUniversalTime(),
                        EndTime = calendarEvent.EndDate.ToUniversalTime(),
                        AllDay = calendarEvent.IsAllDayEvent
                    }

                };
                if (!string.IsNullOrEmpty(calendarEvent.Label))
                {
                    // Only a label matching a cached calendar category sets VisualLabelId;
                    // otherwise the field keeps its default.
                    newCal.Calendar.VisualLabelId = GetLabelIdFromName(calendarEvent.Label);
                }
                newCal.Calendar.Subject = calendarEvent.Subject;
                newCal.Calendar.VisualStatusId = 0;
                newCal.Calendar.Location = calendarEvent.Location;
                newCal.Calendar.CreatedBy = Global.LoginUserId;
                newCal.Calendar.ModifiedBy = Global.LoginUserId;
                newCal.Calendar.OwnerId = Global.LoginUserId;
                newCal.Calendar.CreatedOn = DateTime.UtcNow;
                newCal.Calendar.Organizer = Global.LoginContact.EmailAddress;
                newCal.Calendar.UID = string.Empty;
                newCal.Recurrence = null;
                newCal.Calendar.RecurrenceType = PELDEBEX.ServerCluster.Calendar.RecurrenceType.None;
                // The description is reduced to its inner text. When that is non-null, it is
                // written into an MHT file under the temp path, which is then uploaded with the
                // event.
                newCal.BodyText = HtmlUtils.GetInnerText(calendarEvent.Description);

                if (newCal.BodyText != null)
                    newCal.TempLoc = MhtUtils.ConvertHtmlBodyToMhtFile(newCal.BodyText, Global.TempPath);

                // The upload is filed as a ContactDocument against the contact id that
                // GetOwnedSystemContactId returns.
                Guid sysCompanyId = Client.Access.Proxy.ServerProvider.Server.ContactDB.GetOwnedSystemContactId();
                var entity = new Entity(EntityType.contact, sysCompanyId);

                if (newCal.TempLoc != null)
                {
                    var fileUploadArgs = new FileUploadArgs(entity, BinaryFileUploadType.ContactDocument, newCal.TempLoc);
                    newCal.FileUploadArgs = fileUploadArgs;
                }


                // With an empty reminder list and recurrence off, the event is stored as a single
                // meeting with no reminders.
                newCal.Reminders = new List<Reminder>();


                var relations = new List<ItemRelation>();
                // Each related entity becomes an ItemRelation to a calendar item, with Guid.Empty
                // as the calendar id.
                relations.AddRange(itemRelations.Select(pEntity => new ItemRelation(pEntity.EntityType, pEntity.Id, ItemType.Calendar, Guid.Empty)));
                newCal.ItemRelations = relations;

                // The fifth argument is true exactly when at least one relation exists.
                var calendarItemNew = new ItemNew(Global.LoginUserId, ItemType.Calendar, Guid.Empty, ItemDirection.In, relations.Count != 0, false);

                Client.Access.Proxy.ServerProvider.Server.CalendarDB.Insert(newCal, calendarItemNew);
                return true;
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "ImportCalendar");
                ReportCalImportError(errors, calendarEvent, exception);
                return false;
            }
        }


        private static void ReportCalImportError(IList<string> errors, ImportedCalendarEvent calendarEvent, Exception exception)
        {
            string error = calendarEvent.ReportError();
            HandleImportError(errors, error, exception);
        }
        /// <summary>
        /// Splits the label on commas and returns the id of the first part that equals a cached
        /// calendar category name, ignoring case; parts are not trimmed. Example: for "Work, Home",
        /// Work is tried first, and " Home" with its leading space matches no category named Home.
        /// </summary>
        private static Guid GetLabelIdFromName(string name)
        {
            var retVal = Guid.Empty;

            if (string.IsNullOrEmpty(name))
            {
                return retVal;
            }
            try
            {
                string[] split = name.Split(',');
                foreach (var categoryName in split)
                {
                    foreach (var cal_category in Calendar_Categories)
                    {
                        if (string.Compare(cal_category.Name, categoryName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            retVal = cal_category.Id;
                            break;
                        }
                    }

                    if (retVal != Guid.Empty)
                        break;
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "GetLabelIdFromName");
            }
            return retVal;
        }
        #endregion
    }
}
