/*
 * Holds one appointment read during an import and writes it through Importer.InsertAppointment,
 * returning success as a Boolean. When the import parameter's IsGM flag is set, Import first
 * normalises the dates. It then resolves the Company name to a cached company and may split a
 * contact name out of the Subject. It also maps the short CalendarCategory code to a full name
 * with ConvertCalendarCategory and may append a unit count. Without IsGM the fields go to the
 * insert unchanged and no entities are linked. ReportError fills a localized message with the
 * Subject.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Access.Proxy;
using System.Windows.Forms;
using PELDEBEX.Client.Classes;

namespace PELDEBEX.Client.Import.Main
{
    internal class ImportedAppointment : BaseImportedEntity
    {
        public String Company { get; set; }    
        public String Contact { get; set; }
        public String Project { get; set; }    
        public String Subject { get; set; }

        public String CalendarCategory { get; set; }

        public String Description { get; set; }

        public String Location { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }

        public Boolean AllDay { get; set; }

        public int Units { get; set; }

        /// <summary>
        /// Text fields start empty rather than null, so Import and ConvertCalendarCategory can call
        /// string methods on them. Both dates start at DateTime.MinValue.
        /// </summary>
        public ImportedAppointment()
        {
            Company = String.Empty;
            Contact = String.Empty;
            Project = String.Empty;
            Subject = String.Empty;
            CalendarCategory = String.Empty;
            Description = String.Empty;
            Location = String.Empty;
            AllDay = false;
            StartDate = DateTime.MinValue;
            DueDate = DateTime.MinValue;
        }

        public override void Add(Object list)
        {

        }

        public override String ToString()
        {
            return " Subject=" + Subject +
                    "  Description=" + Description +
                    "  Location=" + Location + " ";
        }

        /// <summary>
        /// Builds the list of entities to link to the appointment and then inserts it. Returns true
        /// only when the insert gives back a non-empty Guid. The categories dictionary is not read
        /// here.
        /// </summary>
        public override Boolean Import(ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<String> errors)
        {          
            List<IEntityItem> entities = new List<IEntityItem>();

            if (importParam.IsGM)
            {
                // A span longer than one day becomes an all-day slot on the start date: start Mon
                // 09:00 and due Wed 10:00 give Mon 00:00 to Tue 00:00. A span of exactly one day
                // takes the else branch.
                if (DueDate - StartDate > new TimeSpan(1, 0, 0, 0))
                {
                    StartDate = StartDate.Date;
                    DueDate = StartDate.Date.AddDays(1);
                    AllDay = true;
                }
                else
                {
                    AllDay = false;
                    // A due date before the start, such as the MinValue default, is replaced by a
                    // one-hour slot from the start.
                    if (DueDate < StartDate)
                    {
                        DueDate = StartDate.AddHours(1);
                    }
                }

                IEntityItem com = null;
                // Only the first company whose name matches is used; com stays null when there is
                // no match.
                if (!String.IsNullOrEmpty(this.Company))
                {
                    var cIds = PELDEBEX.Client.Access.Cache.Shared.CompanyDB.GetCompaniesFromName(this.Company);
                    if (cIds != null && cIds.Count > 0)
                        com = Access.Cache.Shared.CompanyDB.CompanyFromCompanyId(cIds[0]);
                }
                // The contact marker is read only when a company was found, because contacts are
                // searched among that company's relations.
                if (!String.IsNullOrEmpty(Subject) && Subject.Contains("(oc:") && com != null)
                {
                    // For "Demo (oc:Name)" the subject becomes "Demo " and the contact becomes
                    // "Name". Every ')' in the tail is removed, not just the closing one.
                    String mySubject = Subject.Substring(0, (Subject.IndexOf("(oc:")));
                    String myContact = Subject.Substring(Subject.IndexOf("(oc:"));
                    myContact = myContact.Replace("(oc:", "").Replace(")", "");

                    // With no text before the marker, the subject is built from the contact, e.g.
                    // "RE: Name".
                    if (String.IsNullOrWhiteSpace(mySubject.Trim()))
                        Subject = "RE: " + myContact;
                    else
                        Subject = mySubject;
                    // Lists the contacts tied to the company by a normal relation, then loads each
                    // one from the contact cache to compare names.
                    var cIds = PELDEBEX.Client.Access.Cache.Shared.EntityRelationDB.ListAllIds(
                        ServerCluster.Common.EntityType.Company, com.Id, ServerCluster.Common.EntityType.Contact, ServerCluster.Common.EntityRelationType.Normal);
                    foreach (var cId in cIds)
                    {
                        var cItem = PELDEBEX.Client.Access.Cache.Shared.ContactDB.ContactFromContactId(cId);
                        // Names are compared trimmed and lower-cased, so more than one matching
                        // contact can be added.
                        if (cItem != null && cItem.Name.Trim().ToLower() == myContact.Trim().ToLower())
                            entities.Add(cItem);
                    }

                }
                // With no matched contact the company itself is linked; with no company, entities
                // stays empty.
                if (entities.Count == 0 && com != null)
                {
                    entities.Add(com);
                }

                CalendarCategory = ConvertCalendarCategory();

                // For a sale with Units 3, "Demo" becomes "Demo, Units - 3".
                if (CalendarCategory == "Completed Sale" && Units > 0)
                {
                    Subject = String.Format("{0}, Units - {1}", Subject, Units);
                }


            }

            var apptId = Importer.InsertAppointment(this, entities, importParam, ref errors);

            return apptId != Guid.Empty;
        }

        public override String ReportError()
        {
            String text = String.Format(LanguageService.GetString("ImportWizard.frmImportWizard.TaskErrorMessage"), Subject);
            return text;
        }        

        /// <summary>
        /// Maps a short category code to a display name without regard to case; the first test that
        /// matches wins. C and D match only exactly, so "C" and "CC" both give Call Back. "CX",
        /// "DX" and an empty code fall through to Other.
        /// </summary>
        internal String ConvertCalendarCategory()
        {
            if (CalendarCategory.ToUpper().StartsWith("A"))
                return "Appointment";
            if (CalendarCategory.ToUpper().Equals("C"))
                return "Call Back";
            if (CalendarCategory.ToUpper().StartsWith("CC"))
                return "Call Back";
            if (CalendarCategory.ToUpper().StartsWith("CI"))
                return "Incoming Call";
            if (CalendarCategory.ToUpper().StartsWith("CM"))
                return "Return Message";
            if (CalendarCategory.ToUpper().StartsWith("CO"))
                return "Outgoing Call";
            if (CalendarCategory.ToUpper().Equals("D"))
                return "To-Do";
            if (CalendarCategory.ToUpper().StartsWith("S"))
                return "Completed Sale";
            if (CalendarCategory.ToUpper().StartsWith("T"))
                return "Next Action";
            if (CalendarCategory.ToUpper().StartsWith("U"))
                return "Other";
            return "Other";
        }
    }
}
