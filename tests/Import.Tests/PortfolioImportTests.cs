/*
 * Exercises the portfolio import, which reads CSV rows keyed by ticket id and creates or updates
 * projects. Each project is linked to the contact found by the row's email and to a company made
 * from the Company column, and other columns are stored as custom fields. AddContact seeds
 * contacts through the server provider. Run builds a CSV file from header and data lines, calls
 * ImportData and captures what OnDone reports; Project and Related then query the store. The tests
 * cover creation, update by a repeated ticket id, refused header sets, and rows whose email
 * matches no contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using Xunit;

namespace Import.Tests
{
    /// <summary>
    /// The portfolio import (FrmImportPortfolio's ImportPortfolioService over the stand-in server).
    /// </summary>
    public class PortfolioImportTests : ImportTestBase
    {
        [Fact]
        public void ImportCreatesProjectsWithParticipantsCompaniesAndCustomFields()
        {
            Guid anna = AddContact("anna@example.org");
            Guid ben = AddContact("ben@example.org");

            // The second row's company differs only in letter case, and the test then expects a
            // single company that keeps the first spelling.
            var (ok, messages) = Run("TicketId,Email,Company,Region",
                "1001,anna@example.org,Nordwind GmbH,North",
                "1002,ben@example.org,nordwind gmbh,South");

            Assert.True(ok);
            Assert.Empty(messages);
            Guid company = Assert.Single(Store.Companies).Company.Id;
            Assert.Equal("Nordwind GmbH", Store.Companies[0].Company.CompanyName);
            ProjectLong project = Project("1001");
            Assert.Equal("1001", project.Project.Name);
            // A column such as Region lands in the extensions under "cf_" plus the lower-cased
            // header, so Region becomes cf_region and Budget becomes cf_budget.
            Assert.Equal("North", project.Extension.Extensions["cf_region"]);
            Assert.Equal("South", Project("1002").Extension.Extensions["cf_region"]);
            // The project is linked to both its contact and its company, and the company is linked
            // to the contact of every row that named it.
            Assert.True(Related(EntityType.Project, project.Project.Id, EntityType.Contact, anna));
            Assert.True(Related(EntityType.Project, project.Project.Id, EntityType.Company, company));
            Assert.True(Related(EntityType.Company, company, EntityType.Contact, anna));
            Assert.True(Related(EntityType.Company, company, EntityType.Contact, ben));
        }

        [Fact]
        public void ExistingTicketIdUpdatesProjectAndAddsParticipants()
        {
            Guid anna = AddContact("anna@example.org");
            Guid ben = AddContact("ben@example.org");
            Run("TicketId,Email,Company,Region", "1001,anna@example.org,Nordwind GmbH,North");

            // The same ticket id comes again with an extra Budget column: the project is updated
            // rather than duplicated, and the single message returned names the ticket.
            var (ok, messages) = Run("TicketId,Email,Company,Region,Budget", "1001,ben@example.org,Ostwind AG,South,2500");

            Assert.True(ok);
            Assert.Contains("1001", Assert.Single(messages));
            ProjectLong project = Assert.Single(Store.Projects);
            Assert.Equal("South", project.Extension.Extensions["cf_region"]);
            Assert.Equal("2500", project.Extension.Extensions["cf_budget"]);
            Guid ostwind = Store.Companies.Single(c => c.Company.CompanyName == "Ostwind AG").Company.Id;
            Guid id = project.Project.Id;
            // Earlier links survive the update: the project now relates to both contacts and also
            // to the newly named company.
            Assert.True(Related(EntityType.Project, id, EntityType.Contact, anna));
            Assert.True(Related(EntityType.Project, id, EntityType.Contact, ben));
            Assert.True(Related(EntityType.Project, id, EntityType.Company, ostwind));
            Assert.True(Related(EntityType.Company, ostwind, EntityType.Contact, ben));
        }

        [Fact]
        public void FilesWithMissingOrUnknownColumnsAreRefused()
        {
            AddContact("anna@example.org");

            // The first file lacks the Company column and the second adds an unknown Colour
            // column; both are refused before anything is written, so the store stays empty.
            var (missingOk, missing) = Run("TicketId,Email,Region", "1001,anna@example.org,North");
            var (unknownOk, unknown) = Run("TicketId,Email,Company,Colour,Region", "1001,anna@example.org,Nordwind GmbH,Red,North");

            Assert.False(missingOk);
            // The single message for the missing column mentions TicketId.
            Assert.Contains("TicketId", Assert.Single(missing));
            Assert.False(unknownOk);
            // An unknown column yields two messages: some text first, then the bare column name.
            Assert.Equal(2, unknown.Count);
            Assert.NotEmpty(unknown[0]);
            Assert.Equal("Colour", unknown[1]);
            Assert.Empty(Store.Projects);
            Assert.Empty(Store.Companies);
        }

        [Fact]
        public void RowWithUnknownContactEmailIsReportedAndSkipped()
        {
            AddContact("anna@example.org");

            // The row with the unknown email is reported and skipped, together with its company,
            // while the next row is imported normally.
            var (ok, messages) = Run("TicketId,Email,Company", "1001,nobody@example.org,Nordwind GmbH", "1002,anna@example.org,Ostwind AG");

            Assert.True(ok);
            Assert.Contains("nobody@example.org", Assert.Single(messages));
            // Ticket ids are stored wrapped as "@" + id + "-V", so 1002 becomes "@1002-V"; Project
            // looks projects up in the same form.
            Assert.Equal("@1002-V", Assert.Single(Store.Projects).Project.TicketId);
            Assert.Equal("Ostwind AG", Assert.Single(Store.Companies).Company.CompanyName);
        }

        internal static Guid AddContact(string email)
        {
            // The first name is the part of the address before the at sign, and the address is
            // marked as the default email.
            return ServerProvider.Server.ContactDB.Insert(new ContactLong
            {
                Contact = new Contact { FirstName = email.Split('@')[0] },
                EmailAddresses = { new EmailAddress { Email = email, IsDefault = true } }
            }).Contact.Id;
        }

        private static ProjectLong Project(string ticketId)
        {
            return Store.Projects.Single(p => p.Project.TicketId == "@" + ticketId + "-V");
        }

        private (bool ok, List<string> messages) Run(params string[] lines)
        {
            bool? ok = null;
            List<string> messages = null;
            var service = new ImportPortfolioService();
            // OnDone has to fire before ImportData returns; otherwise ok stays null and the
            // assertion below fails.
            service.OnDone += (sender, success, results) =>
            {
                ok = success;
                messages = results;
            };
            // CsvFile turns the header line and data lines into the file handed to the import.
            service.ImportData(CsvFile(lines));
            Assert.True(ok.HasValue, "the import did not report its end");
            return (ok.Value, messages);
        }
    }
}
