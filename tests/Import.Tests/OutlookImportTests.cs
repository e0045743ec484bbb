/*
 * Tests that the Outlook reader turns mailbox folders into a DataTable whose columns follow the
 * configured contact and task field lists, and that such a table can feed the wizard's import
 * engine. Read builds one OutlookFolder per folder id in a fixed store, runs the reader and blocks
 * until its WorkerCompleted callback hands over the table. Row then picks single rows by column
 * value. The contact and task tests check column order and cell values. The last test passes a
 * read table with column mappings to the Import helper and inspects the contacts that reach the
 * store.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.Client.Outlook;
using PELDEBEX.Client.Outlook.Model;
using PELDEBEX.ServerCluster.Client;
using Xunit;

namespace Import.Tests
{
    public class OutlookImportTests : ImportTestBase
    {
        // Reads folders of the shipped mailbox (Mailbox.json) as the wizard does: the reader runs, the table arrives in WorkerCompleted.
        private static DataTable Read(OutlookType type, params string[] folderIds)
        {
            // Every id becomes a folder in the same store with the same OutlookType, so one call
            // can merge several folders into one table; with two contact folders the contact test
            // expects four rows in total.
            var folders = folderIds.Select(id => new OutlookFolder { Id = new OutlookFolderId { StoreId = "store-main", FolderId = id }, OutlookType = type }).ToList();
            DataTable table = null;
            // The event handle bridges the reader's callback and this thread, so the wait has to
            // finish inside the using block, before the handle is disposed.
            using (var done = new ManualResetEventSlim())
            {
                var reader = new OutlookReader();
                reader.WorkerCompleted += (sender, success, result) =>
                {
                    // A failed run yields null, so a test that uses the table fails instead of
                    // reading partial data.
                    table = success ? result : null;
                    done.Set();
                };
                reader.Run(folders, false, false, null);
                // The 30-second bound turns a hung reader into a failing assertion instead of a
                // stuck test run.
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "the Outlook reader did not finish");
            }

            return table;
        }

        private static DataRow Row(DataTable table, string column, string value)
        {
            // Single throws when no row or more than one row matches, so each lookup also asserts
            // that the key value is unique; Equals(object, object) compares the boxed cell with
            // the string, and a DBNull cell never matches.
            return table.Rows.Cast<DataRow>().Single(r => Equals(r[column], value));
        }

        [Fact]
        public void ContactFoldersGiveTheConfiguredColumnsAndTheMailboxValues()
        {
            DataTable table = Read(OutlookType.Contact, "contacts", "contacts-partners");

            // Assert.Equal on two sequences also checks order, so the table's columns must come in
            // the key order of the configured contact fields.
            Assert.Equal(OutlookConfiguration.Instance.ContactFields.Keys, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(4, table.Rows.Count);
            DataRow anna = Row(table, "LastName", "Berger");
            // Values are compared pairwise with the column list on the next line; the birthday
            // must arrive as a DateTime, not as a string.
            Assert.Equal(new object[] { "Dr.", "Anna", "anna.berger@berger-consulting.example", "anna@home.example", "Customer;Consulting", "+49 89 1234560", "+49 170 5550101", "München", new DateTime(1975, 3, 14) },
                new[] { "Title", "FirstName", "Email1Address", "Email2Address", "Categories", "BusinessTelephoneNumber", "MobileTelephoneNumber", "BusinessAddressCity", "Birthday" }.Select(c => anna[c]));
            DataRow wolf = Row(table, "LastName", "Wolf");
            Assert.Equal(new object[] { "Peter", "Potsdam", "Brandenburg", "Friedrichstr. 5" }, new[] { "MiddleName", "HomeAddressCity", "HomeAddressState", "BusinessAddressStreet" }.Select(c => wolf[c]));
            Assert.Equal("+33 1 44556677", Row(table, "LastName", "Martin")["HomeTelephoneNumber"]);
            DataRow baker = Row(table, "LastName", "Baker");
            Assert.Equal("tom@baker-ltd.example", baker["Email1Address"]);
            // Fields missing from a mailbox entry must be DBNull rather than empty strings, which
            // is what IsNull detects.
            Assert.True(baker.IsNull("Email2Address") && baker.IsNull("BusinessTelephoneNumber"));
        }

        [Fact]
        public void TaskFolderGivesTheConfiguredColumnsWithNamedStatusAndPriorityAndLocalDates()
        {
            DataTable table = Read(OutlookType.Task, "tasks");

            Assert.Equal(OutlookConfiguration.Instance.TaskFields.Keys, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(3, table.Rows.Count);
            DataRow offer = Row(table, "Subject", "Send offer to Berger Consulting");
            // The due date is given in UTC and converted to local time, so the reader is expected
            // to hand out local DateTimes; PercentComplete is compared as the boxed int 50, so
            // another numeric type would not match.
            Assert.Equal(new object[] { "In progress", "High", 50, new DateTime(2024, 5, 10, 15, 0, 0, DateTimeKind.Utc).ToLocalTime() },
                new[] { "StatusName", "PriorityName", "PercentComplete", "DueDate" }.Select(c => offer[c]));
            Assert.Equal(new object[] { "Completed", "Low" }, new[] { "StatusName", "PriorityName" }.Select(c => Row(table, "Subject", "Archive old price lists")[c]));
            Assert.Equal("Not started", Row(table, "Subject", "Call Wolf & Partner about delivery")["StatusName"]);
        }

        [Fact]
        public void OutlookContactsImportThroughTheWizardEngineWithEmailAndPhone()
        {
            DataTable table = Read(OutlookType.Contact, "contacts");

            // Each pair maps a target property (left) to a table column (right); the dotted names
            // address one item of a contact's email and phone lists.
            List<string> errors = Import<ImportedContact>(table, null, ("FirstName", "FirstName"), ("LastName", "LastName"), ("JobTitle", "JobTitle"),
                ("EmailAddresses.EmailAddress", "Email1Address"), ("PhoneNumbers.PhoneNumber", "BusinessTelephoneNumber"));

            Assert.Empty(errors);
            // Only the single "contacts" folder is read here, so two contacts are expected rather
            // than the four of the merged read.
            Assert.Equal(2, Store.Contacts.Count);
            ContactLong anna = Store.Contacts.Single(c => c.Contact.LastName == "Berger");
            Assert.Equal(("Anna", "Managing Director"), (anna.Contact.FirstName, anna.Contact.JobTitle));
            Assert.Equal("anna.berger@berger-consulting.example", anna.EmailAddresses.Single().Email);
            Assert.Equal("+49 89 1234560", anna.PhoneNumbers.Single().FullNumber);
            ContactLong wolf = Store.Contacts.Single(c => c.Contact.LastName == "Wolf");
            Assert.Equal("j.wolf@wolf-partner.example", wolf.EmailAddresses.Single().Email);
            Assert.Equal("+49 30 9876540", wolf.PhoneNumbers.Single().FullNumber);
        }
    }
}
