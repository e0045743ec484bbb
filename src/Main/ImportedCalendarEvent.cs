/*
 * Holds one calendar entry read during import and writes it through Importer.ImportCalendar. When
 * ImportParam.IsGM is set, Import first normalises the start and end times. It then looks up a
 * company by name in the shared cache and may match a contact from the subject. Finally it
 * rewrites Label to a project code, and for the current general project it appends the message
 * number to the subject. Without IsGM the entry goes to ImportCalendar unchanged, with no
 * associations.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Utility;
using PELDEBEX.Client.Framework.Element;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Contact.Interface;

namespace PELDEBEX.Client.Import.Main
{
    internal class ImportedCalendarEvent : BaseImportedEntity
    {
        private string m_company;
        private string m_contact;
        private string m_project;
        private string m_label;
        private string m_subject;
        private string m_description;
        private string m_location;
        private DateTime m_startDate;
        private DateTime m_endDate;
        private bool m_isAllDayEvent;
        /// <summary>
        /// Appended to the subject only when Label maps to GeneralCurrent and this value is above
        /// zero.
        /// </summary>
        private int m_messageID;
        public String Company
        {
            get { return m_company; }
            set { m_company = value; }
        }
        public String Contact
        {
            get { return m_contact; }
            set { m_contact = value; }
        }
        public String Project
        {
            get { return m_project; }
            set { m_project = value; }
        }

        public String Label
        {
            get { return m_label; }
            set { m_label = value; }
        }
        public String Subject
        {
            get { return m_subject; }
            set { m_subject = value; }
        }
        public String Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        public String Location
        {
            get { return m_location; }
            set { m_location = value; }
        }
        public DateTime StartDate
        {
            get { return m_startDate; }
            set { m_startDate = value; }
        }
        public DateTime EndDate
        {
            get { return m_endDate; }
            set { m_endDate = value; }
        }
        public bool IsAllDayEvent
        {
            get { return m_isAllDayEvent; }
            set { m_isAllDayEvent = value; }
        }
        public int MessageID
        {
            get { return m_messageID; }
            set { m_messageID = value; }
        }

        /// <summary>
        /// Strings start empty, so the Contains, Substring and ToUpper calls in Import and
        /// GetMappedProject work on unset fields. MessageID stays 0, so no number is appended
        /// unless it is set.
        /// </summary>
        public ImportedCalendarEvent()
        {
            Company = String.Empty;
            Contact = String.Empty;
            Project = String.Empty;
            Subject = String.Empty;
            Label = String.Empty;
            Description = String.Empty;
            Location = String.Empty;
            IsAllDayEvent = false;
            StartDate = DateTime.MinValue;
            EndDate = DateTime.MinValue;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="list"></param>
        public override void Add(object list)
        {
        }
        /// <summary>
        /// Joins with single spaces, so empty fields leave extra spaces, for example two spaces
        /// when Description is empty.
        /// </summary>
        public override String ToString()
        {
            return Subject + " " + Description + " " + Location;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="importParam"></param>
        /// <param name="categories"></param>
        /// <returns></returns>
        public override bool Import(ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            // Collects the contact or company items that ImportCalendar links to the event. The
            // list stays empty when IsGM is false.
            List<IEntityItem> associations = new List<IEntityItem>();
            if (importParam.IsGM)
            {
                // A span of more than one day becomes a single all-day event. For example, 26
                // hours starting at 09:00 becomes midnight to the next midnight. A span of exactly
                // 24 hours is not greater, so it stays a timed event.
                if (EndDate - StartDate > new TimeSpan(1, 0, 0, 0))
                {
                    StartDate = StartDate.Date;
                    // StartDate has already been cut to midnight, so EndDate is exactly one day
                    // later.
                    EndDate = StartDate.Date.AddDays(1);

                    IsAllDayEvent = true;
                }
                else
                {
                    IsAllDayEvent = false;
                    // An end before the start is replaced by a one-hour event from the start.
                    if (EndDate < StartDate)
                    {
                        EndDate = StartDate.AddHours(1);
                    }
                }


                #region Check for existing related contact and company

                CompanyItem com = null;
                // Only the first id the name lookup returns is used.
                if (!String.IsNullOrEmpty(Company))
                {
                    // this is not really unique as company names are not unique
                    IList<Guid> company_ids = Client.Access.Cache.Shared.CompanyDB.GetCompaniesFromName(Company);
                    if (company_ids != null && company_ids.Count > 0)
                    {
                        com = Client.Access.Cache.Shared.CompanyDB.CompanyFromCompanyId(company_ids[0]);
                    }
                }
                // we have both a pair of con/com then see if we have a contact and company relation
                // with this name and assign it
                if (!String.IsNullOrEmpty(Subject) && Subject.Contains("|") && com != null)
                {
                    string left = Subject.Substring(0, Subject.IndexOf("|"));
                    // Right starts at the bar itself, so the next line strips every "|" and "<".
                    // For example, "Review|<Name" gives left "Review" and right "Name".
                    string right = Subject.Substring(Subject.IndexOf("|"));

                    right = right.Replace("|", "").Replace("<", ""); // import right is the name of this guy

                    // A blank left part, as in "|<Name", makes the subject NEWS_META_TAG followed
                    // by "Name". Otherwise the subject keeps only the left part.
                    if (String.IsNullOrEmpty(left.Trim()))
                    {
                        Subject = PELDEBEX.Client.Global.Constant.NEWS_META_TAG + right;
                    }
                    else
                    {
                        Subject = left;
                    }

                    // Walks the contacts linked to the company by WebMail relations. Every contact
                    // whose trimmed name equals right, ignoring case, is added, so several matches
                    // give several associations.
                    foreach (Guid cid in Client.Access.Cache.Shared.EntityRelationDB.ListAllIds(
                                EntityType.Company,
                                    com.Id, EntityType.Contact, EntityRelationType.WebMail))
                    {
                        ContactItem item = Client.Access.Cache.Shared.ContactDB.ContactFromContactId(cid);
                        if (item != null)
                        {
                            if (String.Compare(item.Name.Trim(), right.Trim(), StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                associations.Add(item);
                            }
                        }
                    }
                }
                // With no matching contact, the company itself becomes the only association.
                if (associations.Count == 0 && com != null)
                {
                    associations.Add(com);
                }
                #endregion

                // Overwrites the raw label with the mapped project code, so the original label
                // text is no longer available after this point.
                Label = GetMappedProject();
                if (Label == Global_Constant.GeneralCurrent && MessageID > 0)
                {
                    // "{1:#}" prints the integer digits. For example, Subject "Sync" with
                    // MessageID 42 becomes "Sync 42".
                    Subject = String.Format("{0} {1:#}", Subject, MessageID);
                }
            }
            // Reached in both branches. When IsGM is false, the event is imported with its raw
            // values and an empty association list.
            return Importer.ImportCalendar(this, associations, importParam, ref errors);
        }
        /// <summary>
        /// Builds the failure message from the lower-cased calendar term and the current Subject,
        /// which Import may already have rewritten.
        /// </summary>
        public override String ReportError()
        {
            return Language.LanguageService.GetString(GlobalImport.MessageFailedImportNoRecord, 
                Language.LanguageService.GetString(Global_Constant.CalendarDlg).ToLower(), Subject);
        }

        #region Helper Functions
        /// <summary>
        /// Compares upper-cased labels, so matching ignores case. SOCIAL and ON HOLD must match
        /// exactly, the others are prefix tests, and the checks run in the order written. For
        /// example, "Administration" gives ZZ.HUMANRES and "Web team" gives GeneralCurrent. Any
        /// label matching no rule, including an empty one, falls through to ZZ.DEV.
        /// </summary>
        internal string GetMappedProject()
        {
            if (Label.ToUpper().StartsWith("INTERNA"))
            {
                return "ZZ.INTERN";
            }
            else if(Label.ToUpper().Equals("SOCIAL"))
            {
                return "ZZ.HUMANRES";
            }
            else if (Label.ToUpper().StartsWith("ADMIN"))
            {
                return "ZZ.HUMANRES";
            }
            else if (Label.ToUpper().StartsWith("COMMUNITY"))
            {
                return "ZZ.COMMCARE";
            }
            else if (Label.ToUpper().StartsWith("COLLEGE"))
            {
                return "ZZ.EDUCATION";
            }
            else if (Label.ToUpper().StartsWith("APPLIED"))
            {
                return "ZZ.CIP_EVENT";
            }
            else if (Label.ToUpper().Equals("ON HOLD"))
            {
                return "ZZ.ONHOLD";
            }
            else if (Label.ToUpper().StartsWith("WEB"))
            {
                return Global_Constant.GeneralCurrent;
            }
            else if (Label.ToUpper().StartsWith("CALENDAR"))
            {
                return "ZZ.INTHOMEAGNT";
            }

            return "ZZ.DEV";

        }
        #endregion
    }
}
