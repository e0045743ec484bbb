/*
 * Turns a list of Outlook folders into a DataTable of contacts or tasks, run as a background
 * worker that reports progress. _Run reports a starting step and hands the folders to
 * ParseContacts. That method picks a field map by the first folder's type, makes one column per
 * map key, and asks an agent service for its URL and profiles. It gathers entry headers from every
 * folder, then fetches each entry, copies it into a nested reader class whose extra properties
 * flatten lists and codes into plain values, and fills one row per entry. A failing entry is
 * logged and skipped; a failure outside the entry loop returns null instead of a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.DependencyInjection;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Outlook;
using PELDEBEX.Client.Outlook.Manager;
using PELDEBEX.Client.Outlook.Model;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Client.Confirm;
using PELDEBEX.Utils.Json;
using System.Runtime.Serialization;

namespace PELDEBEX.Client.Import.Main
{
    public class OutlookReader : AsyncWorker<List<OutlookFolder>, DataTable>
    {
        /// <summary>
        /// The four services are read from the application-wide service provider in the constructor
        /// and shared by every ParseContacts call on this instance.
        /// </summary>
        private readonly IOutlookTaskService _taskService;
        private readonly IOutlookContactService _contactService;
        private readonly IOutlookAgentAddressService _agentAddressService;
        private readonly IOutlookProfileService _profileService;

        /// <summary>
        /// GetService&lt;T&gt; returns null for a type that is not registered, so a missing
        /// registration shows up only when ParseContacts first uses that field, inside its outer
        /// try.
        /// </summary>
        public OutlookReader()
        {
            _taskService = ApplicationDependencyInjection.ServiceProvider.GetService<IOutlookTaskService>();
            _contactService = ApplicationDependencyInjection.ServiceProvider.GetService<IOutlookContactService>();
            _agentAddressService = ApplicationDependencyInjection.ServiceProvider.GetService<IOutlookAgentAddressService>();
            _profileService = ApplicationDependencyInjection.ServiceProvider.GetService<IOutlookProfileService>();
        }

        /// <summary>
        /// Reports step 0 of 1 before any agent call, so the progress display has a label while
        /// headers load; the table ParseContacts returns, possibly null, becomes the worker's
        /// result.
        /// </summary>
        protected override DataTable _Run(List<OutlookFolder> folders)
        {
            m_logger.LogDebug("OutlookReader: _Run");

            // Progress
            OnWorkerProgress(0, 1, LanguageService.GetString(LanguageConstant.IMPORT_PROCESSING_RECORDS, EntityName.ContactPlural.ToLower()));

            // Parse all Contacts
            return ParseContacts(folders);
        }

        /// <summary>
        /// Returns an empty table with no columns when there are no folders or the first folder is
        /// neither a contact nor a task folder, null when setup or header loading throws, and
        /// otherwise one row per entry that could be fetched and mapped. The type of folders[0]
        /// decides the service and reader class used for every folder in the list.
        /// </summary>
        public DataTable ParseContacts(List<OutlookFolder> folders)
        {
            DataTable source = new DataTable();

            // Everything up to the return is guarded, so an exception from config, the agent URL,
            // profile loading or header loading replaces the table with null.
            try
            {
                // Check
                if (folders == null || folders.Count == 0) return source;

                // Create the columns of the data table with names specified in the configuration
                Dictionary<string, string> fields = null;
                // Each map pair has a column name as its key and a reader-class property name as
                // its value, for example a pair ("Email", "Email1Address") fills column "Email"
                // from OutlookContactReader.Email1Address.
                if (folders[0].OutlookType == OutlookType.Contact)
                {
                    fields = OutlookConfiguration.Instance.ContactFields;
                }
                else if (folders[0].OutlookType == OutlookType.Task)
                {
                    fields = OutlookConfiguration.Instance.TaskFields;
                }

                // Check
                if (fields == null) return source;

                foreach (KeyValuePair<string, string> pair in fields)
                {
                    // Columns are typed object, so whatever a reader property returns (string,
                    // date, number or null) can be stored without conversion.
                    DataColumn col = new DataColumn(pair.Key, typeof(object));
                    source.Columns.Add(col);
                }

                // Extract headers
                List<OutlookEntryHeader> headers = new List<OutlookEntryHeader>();

                // Get url from config
                var url = _agentAddressService.GetOutlookAgentUrlAddress();

                // Get profile from agent
                var profiles = Task.Run(() => { return _profileService.LoadAllOutlookProfiles(url).Result; }).GetAwaiter().GetResult();

                // The agent URL and the profiles' DefaultProfile are fetched once and reused for
                // every folder and entry call below.
                foreach (var folder in folders)
                {
                    // Load headers
                    IEnumerable<OutlookEntryHeader> headerFolder;
                    // Tested against folders[0], not the current folder, so a folder of another
                    // type in the list is still read with the first folder's service.
                    if (folders[0].OutlookType == OutlookType.Contact)
                    {
                        // Each asynchronous service call is run through Task.Run and then blocked
                        // on, so this worker thread waits for every agent reply in turn;
                        // DateTime.MinValue is passed as the date argument.
                        headerFolder = Task.Run(() => { return _contactService.LoadAll(url, profiles.DefaultProfile, folder.Id.StoreId, folder.Id.FolderId, new DateTime()).Result; }).GetAwaiter().GetResult();
                    }
                    else if (folders[0].OutlookType == OutlookType.Task)
                    {
                        headerFolder = Task.Run(() => { return _taskService.LoadAll(url, profiles.DefaultProfile, folder.Id.StoreId, folder.Id.FolderId, new DateTime()).Result; }).GetAwaiter().GetResult();
                    }
                    else
                    {
                        headerFolder = new List<OutlookEntryHeader>();
                    }

                    foreach (OutlookEntryHeader header in headerFolder)
                    {
                        // All headers from all folders are collected before any entry is fetched,
                        // so the total count for progress is known before the first row.
                        headers.Add(header);
                    }
                }

                // maxcount counts every header, while count grows only after a row is added; with
                // 10 headers of which 2 fail, progress ends at 8 of 10.
                int maxcount = headers.Count;
                int count = 0;

                // Extract entries
                foreach (OutlookEntryHeader header in headers)
                {
                    // A failure here only loses this one entry: the row is not added, count does
                    // not advance, and the loop moves to the next header.
                    try
                    {
                        // Use an inner class / object to replace in the json new field names contain the entry required by the data table reference
                        object entry;
                        if (folders[0].OutlookType == OutlookType.Contact)
                        {
                            var entryInfo = Task.Run(() => { return _contactService.Get(url, profiles.DefaultProfile, header.Id.StoreId, header.Id.EntryId).Result; }).GetAwaiter().GetResult();
                            // The JSON round trip copies the fetched contact's data into an
                            // OutlookContactReader, which adds the flattened properties the field
                            // map can name; a null result leaves entry null.
                            entry = (entryInfo is null) ? null : entryInfo.ToJson().FromJson<OutlookContactReader>();
                        }
                        else if (folders[0].OutlookType == OutlookType.Task)
                        {
                            var entryInfo = Task.Run(() => { return _taskService.Get(url, profiles.DefaultProfile, header.Id.StoreId, header.Id.EntryId).Result; }).GetAwaiter().GetResult();

                            if (entryInfo is null)
                            {
                                entry = null;
                            }
                            else
                            {
                                // Convert zulu time to client local time
                                if (entryInfo.StartDate.HasValue) entryInfo.StartDate = entryInfo.StartDate.Value.ToLocalTime();
                                // Both dates are changed before the JSON copy, so the reader
                                // object and the row carry local times. DateTime.ToLocalTime
                                // treats a value of unspecified kind as UTC.
                                if (entryInfo.DueDate.HasValue) entryInfo.DueDate = entryInfo.DueDate.Value.ToLocalTime();

                                entry = entryInfo.ToJson().FromJson<OutlookTaskReader>();
                            }
                        }
                        else
                        {
                            // Do not process if not contact or task
                            continue;
                        }

                        //Fields in my custom klass need to have the same name as fields i want, or do some simple mapping
                        DataRow dataRow = source.NewRow();
                        // Walks the same map that created the columns, so every column gets a
                        // value, looked up on the reader object by the property name in
                        // pair.Value.
                        foreach (KeyValuePair<string, string> pair in fields)
                        {
                            // Logs the property name being read, which identifies the failing
                            // field when the inner catch logs an error.
                            m_logger.LogDebug("dataRow[" + pair.Value + "]");
                            string key = pair.Value;
                            object value = entry.GetValue(key);
                            dataRow[pair.Key] = value;
                        }
                        // The row joins the table only after every cell is set, so a failure
                        // part-way through never leaves a half-filled row.
                        source.Rows.Add(dataRow);

                        // Update progress
                        OnWorkerProgress(++count, maxcount, LanguageService.GetString(LanguageConstant.IMPORT_PROCESSING_RECORDS, EntityName.Contact.ToLower(), count, maxcount));
                    }
                    catch (Exception ex)
                    {
                        // Logged under the tag "ParseItem" with no entry details, then the loop
                        // continues.
                        m_logger.LogError(ex, "ParseItem");
                    }
                }
            }
            catch (Exception ex)
            {
                // On an outer failure any rows already built are dropped and null is returned, so
                // a caller can tell a failed parse from an empty one.
                m_logger.LogError(ex, string.Format("OutlookReader: Can not parse Outlook"));
                source = null;
            }

            return source;
        }

        #region Nested Class - OutlookContactReader

        /// <summary>
        /// Object created to make for easy D2D import by parsing and matching weird field names to sensible ones
        /// </summary>
        [Serializable]
        [DataContract]
        private class OutlookContactReader : OutlookContact
        {
            /// <summary>
            /// Each EmailN property returns the address at index N-1, or null when the list is
            /// shorter; a contact with two addresses gives Email1 and Email2 values and a null
            /// Email3Address.
            /// </summary>
            public string Email1Address
            {
                get
                {
                    if (base.EmailAddresses.Count is 0)
                        return null;
                    return base.EmailAddresses[0].EmailAddr;
                }
            }

            public string Email2Address
            {
                get
                {
                    if (base.EmailAddresses.Count < 2)
                        return null;
                    return base.EmailAddresses[1].EmailAddr;
                }
            }

            public string Email3Address
            {
                get
                {
                    if (base.EmailAddresses.Count < 3)
                        return null;
                    return base.EmailAddresses[2].EmailAddr;
                }
            }

            /// <summary>
            /// Joins the category names with ';' and strips the last separator, so ["Red", "Blue"]
            /// becomes "Red;Blue"; no categories give an empty string, not null.
            /// </summary>
            public string Categories
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string description in base.CategoryNames)
                    {
                        sb.Append(description + ";");
                    }
                    if (sb.Length > 0)
                        sb.Remove(sb.Length - 1, 1);
                    return sb.ToString();
                }
            }

            public string BusinessTelephoneNumber
            {
                get
                {
                    // Each phone property returns the number of the first entry whose label
                    // matches the given label by StringUtils.EqualsInvariant, or null when no
                    // entry has that label.
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusiness"))?.PhoneNumber;
                }
            }

            public string Business2TelephoneNumber
            {
                get
                {
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusiness2"))?.PhoneNumber;
                }
            }

            public string BusinessFaxNumber
            {
                get
                {
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusinessFax"))?.PhoneNumber;
                }
            }

            public string HomeTelephoneNumber
            {
                get
                {
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHome"))?.PhoneNumber;
                }
            }

            public string Home2TelephoneNumber
            {
                get
                {
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHome2"))?.PhoneNumber;
                }
            }

            public string HomeFaxNumber
            {
                get
                {
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHomeFax"))?.PhoneNumber;
                }
            }

            public string MobileTelephoneNumber
            {
                get
                {
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlMobile"))?.PhoneNumber;
                }
            }

            public string OtherTelephoneNumber
            {
                get
                {
                    return base.PhoneNumbers.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlOtherTelephone"))?.PhoneNumber;
                }
            }

            /// <summary>
            /// Each address property searches the list again for the first address with the given
            /// label, then returns one part of it; postal code comes from Zip, state from Region,
            /// and street from Street1 only.
            /// </summary>
            public string HomeAddressCity
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHome"))?.City;
                }
            }

            public string HomeAddressCountry
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHome"))?.Country;
                }
            }

            public string HomeAddressPostalCode
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHome"))?.Zip;
                }
            }

            public string HomeAddressState
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHome"))?.Region;
                }
            }

            public string HomeAddressStreet
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlHome"))?.Street1;
                }
            }

            /// <summary>
            /// Business address parts use the label "OlBusiness", the same label the business phone
            /// properties match against the phone list.
            /// </summary>
            public string BusinessAddressCity
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusiness"))?.City;
                }
            }

            public string BusinessAddressCountry
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusiness"))?.Country;
                }
            }

            public string BusinessAddressPostalCode
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusiness"))?.Zip;
                }
            }

            public string BusinessAddressState
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusiness"))?.Region;
                }
            }

            public string BusinessAddressStreet
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlBusiness"))?.Street1;
                }
            }

            /// <summary>
            /// Other address parts use the label "OlOther", which differs from the
            /// "OlOtherTelephone" label used for the other phone number.
            /// </summary>
            public string OtherAddressCity
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlOther"))?.City;
                }
            }

            public string OtherAddressCountry
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlOther"))?.Country;
                }
            }

            public string OtherAddressPostalCode
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlOther"))?.Zip;
                }
            }

            public string OtherAddressState
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlOther"))?.Region;
                }
            }

            public string OtherAddressStreet
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlOther"))?.Street1;
                }
            }

            /// <summary>
            /// Mailing address parts come from the address labelled "OlPostalAddress".
            /// </summary>
            public string MailingAddressCity
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlPostalAddress"))?.City;
                }
            }

            public string MailingAddressCountry
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlPostalAddress"))?.Country;
                }
            }

            public string MailingAddressPostalCode
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlPostalAddress"))?.Zip;
                }
            }

            public string MailingAddressState
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlPostalAddress"))?.Region;
                }
            }

            public string MailingAddressStreet
            {
                get
                {
                    return base.Addresses.FirstOrDefault(m => StringUtils.EqualsInvariant(m.Label, "OlPostalAddress"))?.Street1;
                }
            }
        }

        #endregion

        #region Nested Class - OutlookTaskReader

        /// <summary>
        /// Object created to make for easy D2D import by parsing and matching weird field names to sensible ones
        /// </summary>
        [Serializable]
        [DataContract]
        private class OutlookTaskReader : OutlookTask
        {
            /// <summary>
            /// Maps the task status to text from LanguageService, so the value shown depends on the
            /// current language; any status not listed returns null and leaves the cell empty.
            /// </summary>
            public string StatusName
            {
                get
                {
                    string result = null;
                    if (base.Status == OutlookTaskStatus.NotStarted)
                    {
                        result = LanguageService.GetString(LanguageConstant.NOT_STARTED);
                    }
                    else if (base.Status == OutlookTaskStatus.InProgress)
                    {
                        result = LanguageService.GetString(LanguageConstant.IN_PROGRESS);
                    }
                    else if (base.Status == OutlookTaskStatus.Complete)
                    {
                        result = LanguageService.GetString(LanguageConstant.COMPLETE);
                    }
                    else if (base.Status == OutlookTaskStatus.Waiting)
                    {
                        result = LanguageService.GetString(LanguageConstant.WAITING);
                    }
                    else if (base.Status == OutlookTaskStatus.Deferred)
                    {
                        result = LanguageService.GetString(LanguageConstant.DEFERRED);
                    }
                    return result;
                }
            }

            /// <summary>
            /// Only the values -1, 0 and 1 are mapped, to low, normal and high text; any other
            /// priority value returns null.
            /// </summary>
            public string PriorityName
            {
                get
                {
                    string result = null;
                    if (base.Priority == -1)
                    {
                        result = LanguageService.GetString(LanguageConstant.LOW);
                    }
                    else if (base.Priority == 0)
                    {
                        result = LanguageService.GetString(LanguageConstant.NORMAL);
                    }
                    else if (base.Priority == 1)
                    {
                        result = LanguageService.GetString(LanguageConstant.HIGH);
                    }
                    return result;
                }
            }
        }

        #endregion
    }
}
