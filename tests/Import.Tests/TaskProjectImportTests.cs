/*
 * Checks the wizard's import engine for tasks and projects. List values such as status, priority
 * and type are matched by name, with defaults for unknown or empty ones. Existing records are kept
 * or updated depending on the import option, and project custom fields are stored in the type of
 * their field. Each test builds a table with ReadCsv, passes it with a mapping of target property
 * to column to Import, then reads the resulting records from Store. The last test drives the
 * wizard control itself and expects a refusal message when projects are chosen without
 * entitlement.
 */
using System;
using System.Linq;
using DevExpress.XtraEditors;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.MetaData;
using PELDEBEX.ServerCluster.Object;
using Xunit;

namespace Import.Tests
{
    public class TaskProjectImportTests : ImportTestBase
    {
        /// <summary>
        /// The left side names the task property and the right side the CSV column of TaskHeader;
        /// all eight columns are mapped.
        /// </summary>
        private static readonly (string, string)[] s_taskMapping =
        {
            ("Subject", "Subject"), ("Description", "Description"), ("StartDate", "Start"), ("DueDate", "Due"),
            ("PercentComplete", "Done"), ("Status", "Status"), ("Priority", "Priority"), ("Type", "Type"),
        };

        private const string TaskHeader = "Subject,Description,Start,Due,Done,Status,Priority,Type";

        private Task Task(string subject)
        {
            // Single throws on duplicates, so every lookup also checks that an import did not
            // create a second task with the same subject.
            return Store.Tasks.Single(t => t.Subject == subject);
        }

        [Fact]
        public void TasksGetTheirListsByNameOrTheDefaults()
        {
            var table = ReadCsv(TaskHeader,
                "Call Acme,About the offer,2026-03-01,2026-03-05,40,In progress,High,Call",
                "Write report,,2026-04-01,2026-04-30,0,Unknown,,Nope");

            // An empty result from Import means no row reported an error, even though the second
            // row carries an unknown status and an unknown type.
            Assert.Empty(Import<ImportedTask>(table, new ImportParam(), s_taskMapping));

            Task call = Task("Call Acme");
            Assert.Equal("About the offer", call.Description);
            // EndDate is converted to local time before its date is taken, so the check holds in
            // any time zone of the test machine.
            Assert.Equal(new DateTime(2026, 3, 5), call.EndDate.ToLocalTime().Date);
            Assert.Equal(40m, call.PercentComplete);
            Assert.Equal(new[] { "In progress", "High", "Call" }, new[] { call.Status.Name, call.Priority.Name, call.Type.Name });
            Task report = Task("Write report");
            // The unknown status "Unknown", the empty priority and the unknown type "Nope" fall
            // back to Not started, Normal and General instead of failing the row.
            Assert.Equal(new[] { "Not started", "Normal", "General" }, new[] { report.Status.Name, report.Priority.Name, report.Type.Name });
        }

        [Fact]
        public void ExistingTaskIsUpdatedOrKept()
        {
            // The first import creates the task; the next two repeat its subject, so the import
            // option decides what happens to the existing one.
            Import<ImportedTask>(ReadCsv(TaskHeader, "Call Acme,first,2026-03-01,2026-03-05,10,In progress,High,Call"), new ImportParam(), s_taskMapping);

            // Keep leaves the existing record untouched, so the description stays "first".
            Import<ImportedTask>(ReadCsv(TaskHeader, "Call Acme,kept,2026-03-01,2026-03-05,90,Waiting,Low,Call"),
                new ImportParam { ImportOption = ContactImportOption.Keep }, s_taskMapping);
            Assert.Equal("first", Task("Call Acme").Description);

            // Update overwrites the fields, and the unknown status "Gone" falls back to the
            // default Not started rather than keeping In progress.
            Import<ImportedTask>(ReadCsv(TaskHeader, "Call Acme,second,2026-03-01,2026-03-05,90,Gone,Low,Call"),
                new ImportParam { ImportOption = ContactImportOption.Update }, s_taskMapping);
            Task call = Task("Call Acme");
            Assert.Equal("second", call.Description);
            Assert.Equal(90m, call.PercentComplete);
            Assert.Equal(new[] { "Not started", "Low" }, new[] { call.Status.Name, call.Priority.Name });
            Assert.Single(Store.Tasks);
        }

        /// <summary>
        /// cf_budget targets a project custom field, and Categories.Category links the project to a
        /// category by name.
        /// </summary>
        private static readonly (string, string)[] s_projectMapping =
        {
            ("Name", "Name"), ("Type", "Type"), ("Description", "Description"), ("Status", "Status"), ("Priority", "Priority"),
            ("StartDate", "Start"), ("DueDate", "Due"), ("PercentComplete", "Done"), ("Categories.Category", "Category"),
            ("cf_budget", "Budget"),
        };

        private const string ProjectHeader = "Name,Type,Description,Status,Priority,Start,Due,Done,Category,Budget";

        private ProjectLong Project(string name)
        {
            return Store.Projects.Single(p => p.Project.Name == name);
        }

        /// <summary>
        /// A project's Status and Priority hold ids of project properties; this resolves such an id
        /// to its name.
        /// </summary>
        private string PropertyName(Guid id)
        {
            return Store.ProjectProperties.Single(p => p.Id == id).Name;
        }

        [Fact]
        public void ProjectsImportWithTheirListsCategoriesAndCustomFields()
        {
            var table = ReadCsv(ProjectHeader, "Relaunch,Customer,New web site,Active,High,2026-01-10,2026-06-30,25,Key accounts,1500.50");

            Assert.Empty(Import<ImportedProject>(table, new ImportParam { AllowEditAll = false }, s_projectMapping));

            ProjectLong relaunch = Project("Relaunch");
            Assert.Equal("New web site", relaunch.Project.Comment);
            // PercentComplete is compared as a float on projects (25f) but as a decimal on tasks
            // (40m).
            Assert.Equal(25f, relaunch.Project.PercentComplete);
            Assert.Equal(new[] { "Active", "High" }, new[] { PropertyName(relaunch.Project.Status), PropertyName(relaunch.Project.Priority) });
            Assert.Equal("Customer", Store.ProjectTypes.Single(t => t.Id == relaunch.Project.TypeId).Name);
            Assert.False(relaunch.Project.AllowEditAll);
            // The budget text 1500.50 must come back as the decimal 1500.50m, not as a string.
            Assert.Equal(1500.50m, relaunch.Extension.Extensions["cf_budget"]);
            var keyAccounts = Store.Categories.Single(c => c.Name == "Key accounts").Id;
            // The category is found by name in the store and must be related to the project.
            Assert.True(Related(EntityType.Category, keyAccounts, EntityType.Project, relaunch.Project.Id));
        }

        [Fact]
        public void ProjectCustomFieldsKeepTheTypeOfTheirField()
        {
            // The metas are added before the import so the mapping can target cf_kickoff,
            // cf_signed and cf_rate, each with its own data type.
            Store.ProjectMetas.Add(new ProjectMeta { Name = "cf_kickoff", Description = "Kick-off", DataType = DataType.DateTime });
            Store.ProjectMetas.Add(new ProjectMeta { Name = "cf_signed", Description = "Signed", DataType = DataType.Date });
            Store.ProjectMetas.Add(new ProjectMeta { Name = "cf_rate", Description = "Rate", DataType = DataType.Decimal });

            Assert.Empty(Import<ImportedProject>(ReadCsv("Name,Kickoff,Signed,Rate", "Relaunch,2026-01-10 14:30,2026-02-01 09:15,0.1234567891"),
                new ImportParam(), ("Name", "Name"), ("cf_kickoff", "Kickoff"), ("cf_signed", "Signed"), ("cf_rate", "Rate")));

            var values = Project("Relaunch").Extension.Extensions;
            // DateTime fields are stored in UTC, so the local 14:30 on that day is converted with
            // ToUniversalTime before comparing.
            Assert.Equal(new DateTime(2026, 1, 10, 14, 30, 0).ToUniversalTime(), values["cf_kickoff"]);
            // A Date field keeps only the date part of the UTC value, so the 09:15 time of day is
            // dropped after conversion.
            Assert.Equal(new DateTime(2026, 2, 1, 9, 15, 0).ToUniversalTime().Date, values["cf_signed"]);
            // The Decimal field keeps all ten fractional digits of the input.
            Assert.Equal(0.1234567891m, values["cf_rate"]);
        }

        [Fact]
        public void ExistingProjectIsUpdatedOrKept()
        {
            // The Category and Budget cells are empty; the first import creates the project with
            // status Planned.
            Import<ImportedProject>(ReadCsv(ProjectHeader, "Relaunch,Customer,first,Planned,Low,2026-01-10,2026-06-30,0,,"), new ImportParam(), s_projectMapping);

            Import<ImportedProject>(ReadCsv(ProjectHeader, "Relaunch,Customer,kept,Active,High,2026-01-10,2026-06-30,50,,"),
                new ImportParam { ImportOption = ContactImportOption.Keep }, s_projectMapping);
            Assert.Equal("first", Project("Relaunch").Project.Comment);

            // Update replaces the comment and the status, and Single then checks that no second
            // project was created.
            Import<ImportedProject>(ReadCsv(ProjectHeader, "Relaunch,Customer,second,Finished,High,2026-01-10,2026-06-30,100,,"),
                new ImportParam { ImportOption = ContactImportOption.Update }, s_projectMapping);
            ProjectLong relaunch = Project("Relaunch");
            Assert.Equal("second", relaunch.Project.Comment);
            Assert.Equal("Finished", PropertyName(relaunch.Project.Status));
            Assert.Single(Store.Projects);
        }

        [Fact]
        public void WizardRefusesProjectsWithoutTheLicence()
        {
            using (var wizard = new CtrlImportWizard())
            {
                // Index 1 of the source type list is taken to be projects, which the expected
                // message confirms by carrying EntityName.Project.
                Field<ComboBoxEdit>(wizard, "m_cmbSrcType").SelectedIndex = 1;
                Field<RadioGroup>(wizard, "m_cmbDataSrc").SelectedIndex = 0;

                // Call invokes the open button's click handler by name, with the wizard as sender.
                Call(wizard, "m_btnOpen_Click", wizard, EventArgs.Empty);
            }

            // Messages must hold exactly the NOT_ENTITLED text formatted with the project entity
            // name, and nothing else.
            Assert.Equal(new[] { PELDEBEX.Client.Language.LanguageService.GetString("NOT_ENTITLED", PELDEBEX.Client.Config.EntityName.Project) }, Messages);
            Assert.Empty(Store.Projects);
        }
    }
}
