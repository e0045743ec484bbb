/*
 * Tests the import that links existing contacts to companies over date ranges. A CSV or Excel file
 * is read by FileDataService and passed with a shared progress object to
 * ContactToCompanyDateRangeImportService, and the companies, categories, relations and date ranges
 * it stores are then checked in Store. Contacts are inserted before each import because rows find
 * contacts by email and an unknown email only yields an error. The progress object's ErrorMessage,
 * Message and LastImportProgress show the outcome, the order of progress reports and cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Relation;
using Xunit;

namespace Import.Tests
{
    public class DateRangeImportTests : ImportTestBase
    {
        /// <summary>
        /// Seventeen columns in fixed order; each row below supplies all seventeen, with empty
        /// cells as consecutive commas.
        /// </summary>
        private const string Header = "Contact First Name,Contact Last Name,Contact Email Address,Company Name,Start Date,End Date,Comment,"
            + "Street1,Street2,City,State,Zip Code,Country,Company Email Address,Company Phone Number,Company Home Page,Company Category";

        /// <summary>
        /// Shared by Import and the assertions, which read it after the import has completed.
        /// </summary>
        private readonly ContactToCompanyDateRangeImportProgress m_progress = new ContactToCompanyDateRangeImportProgress();

        private string Csv(params string[] rows)
        {
            // Joins the header and rows with CRLF and writes them to research.csv, returning the
            // path.
            return WriteFile("research.csv", string.Join("\r\n", new[] { Header }.Concat(rows)));
        }

        private async Task Import(string path, CancellationToken token = default)
        {
            // Fresh services for each import; the token is passed through so a cancelled token can
            // be tested.
            var service = new ContactToCompanyDateRangeImportService(new CompanyService(), new ContactService(), new RelationService(), new DateRangeService());
            await service.Import(new FileDataService().GetDataFromFile(path), m_progress, token);
        }

        private static Guid Contact(string email)
        {
            // A contact with only a first name and one email, enough for rows to find it by email.
            return ServerProvider.Server.ContactDB.Insert(new ContactLong
            {
                Contact = new Contact { FirstName = email.Split('@')[0] },
                EmailAddresses = { new EmailAddress { Email = email } }
            }).Contact.Id;
        }

        /// <summary>
        /// True only for a CompanyToContact relation from this company to this contact.
        /// </summary>
        private static bool Related(Guid companyId, Guid contactId)
        {
            return Store.Relations.Any(r => r.Type == EntityRelationType.CompanyToContact && r.LeftType == EntityType.Company
                && r.LeftId == companyId && r.RightType == EntityType.Contact && r.RightId == contactId);
        }

        [Fact]
        public async Task ImportCreatesCategoriesAndCompaniesAndRelatesContactsWithTheirDateRanges()
        {
            Guid anna = Contact("anna@example.org");
            Guid ben = Contact("ben@example.org");
            Guid old = ServerProvider.Server.CompanyDB.Insert(new CompanyLong { Company = new Company { CompanyName = "Old Corp" } }).Company.Id;

            // Row one creates a company with address, contact details and a nested category; row
            // two finds the contact despite an upper-case email and the existing company despite a
            // lower-case name, with no end date; row three adds a second contact to the new
            // company.
            await Import(Csv(
                "Anna,Alt,anna@example.org,New Corp,2020-01-01,2020-12-31,Lead,Main St 1,,Berlin,BE,10115,Germany,info@new.example,+49 30 123456,www.new.example, Research / Pharma ",
                "Anna,Alt,ANNA@example.org,old corp,2021-02-01,,,,,,,,,,,,",
                "Ben,Bauer,ben@example.org,New Corp,2019-05-01,2019-06-30,Advisor,,,,,,,,,,"));

            Assert.Equal("", m_progress.ErrorMessage);
            Assert.Equal(ImportResult.Success, m_progress.LastImportProgress.ImportResult);
            // The cell " Research / Pharma " is split on the slash and trimmed into a parent under
            // the root and a child under it, and the company is linked to the child.
            Category research = Store.Categories.Single(c => c.Name == "Research");
            Category pharma = Store.Categories.Single(c => c.Name == "Pharma");
            Assert.Equal(Store.CategoryRootId, research.ParentId);
            Assert.Equal(research.Id, pharma.ParentId);

            CompanyLong created = Store.Companies.Single(c => c.Company.CompanyName == "New Corp");
            // Two companies means the lower-case name reused the existing one rather than creating
            // a third.
            Assert.Equal(2, Store.Companies.Count);
            Assert.Equal("www.new.example", created.Company.Homepage);
            Assert.Equal("info@new.example", created.EmailAddresses.Single().Email);
            Assert.Equal("+49 30 123456", created.PhoneNumbers.Single().FullNumber);
            PostAddress address = created.PostAddresses.Single();
            Assert.Equal(("Main St 1", "Berlin", "BE", "10115", "Germany"), (address.Street1, address.City, address.Region, address.Zip, address.Country));
            Assert.Contains(Store.Relations, r => r.LeftType == EntityType.Category && r.LeftId == pharma.Id && r.RightId == created.Company.Id);

            Assert.True(Related(created.Company.Id, anna) && Related(old, anna) && Related(created.Company.Id, ben));
            // One date range per row, told apart by contact and company.
            Assert.Equal(3, Store.DateRanges.Count);
            var lead = Store.DateRanges.Single(d => d.ContactId == anna && d.CompanyId == created.Company.Id);
            Assert.Equal((new DateTime(2020, 1, 1), new DateTime(2020, 12, 31), "Lead"), (lead.StartDate.Value, lead.EndDate.Value, lead.Comment));
            var open = Store.DateRanges.Single(d => d.ContactId == anna && d.CompanyId == old);
            // An empty End Date cell gives an open range with a null EndDate.
            Assert.Equal((new DateTime(2021, 2, 1), (DateTime?)null), (open.StartDate.Value, open.EndDate));
            Assert.Equal("Ben", Store.DateRanges.Single(d => d.ContactId == ben).ContactFirstName);
        }

        [Fact]
        public async Task ExcelFileIsReadThroughTheExcelReaderAndImported()
        {
            Guid anna = Contact("anna@example.org");
            Guid ben = Contact("ben@example.org");

            // The workbook is read from a Data folder beside the test binaries.
            await Import(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "research.xlsx"));

            Assert.Equal("", m_progress.ErrorMessage);
            Guid company = Store.Companies.Single(c => c.Company.CompanyName == "New Corp").Company.Id;
            Assert.True(Related(company, anna) && Related(company, ben));
            var lead = Store.DateRanges.Single(d => d.ContactId == anna);
            Assert.Equal((new DateTime(2020, 1, 1), new DateTime(2020, 12, 31), "Lead"), (lead.StartDate.Value, lead.EndDate.Value, lead.Comment));
            var advisor = Store.DateRanges.Single(d => d.ContactId == ben);
            // The spreadsheet's second row has no end date, so EndDate is null here.
            Assert.Equal((new DateTime(2019, 5, 1), (DateTime?)null, "Advisor"), (advisor.StartDate.Value, advisor.EndDate, advisor.Comment));
        }

        [Fact]
        public async Task BlankEmailBlankCompanyAndUnknownContactAreTheOnlyErrors()
        {
            Guid anna = Contact("anna@example.org");

            // Rows one to three each fail for a different reason; row four is valid and must still
            // be stored.
            await Import(Csv(
                "No,Mail,,New Corp,2020-01-01,,,,,,,,,,,,",
                "Anna,Alt,anna@example.org,,2020-01-01,,,,,,,,,,,,",
                "Ghost,Guest,ghost@example.org,New Corp,2020-01-01,,,,,,,,,,,,",
                "Anna,Alt,anna@example.org,New Corp,2020-03-01,,,,,,,,,,,,"));

            // ErrorMessage holds one line per failed row, so splitting on NewLine and dropping
            // blanks gives the errors in row order.
            string[] errors = m_progress.ErrorMessage.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, errors.Length);
            Assert.Contains("Research 1: contact email address is blank.", errors[0]);
            Assert.Contains("Research 2: company name is blank.", errors[1]);
            Assert.Contains("'ghost@example.org'", errors[2]);
            Assert.Contains("Contact not found", errors[2]);
            // Every error also appears in Message, and a run with row errors still ends as
            // Success.
            Assert.All(errors, e => Assert.Contains(e, m_progress.Message));
            Assert.Equal(ImportResult.Success, m_progress.LastImportProgress.ImportResult);
            // Row two's company is blank, so this contact's only range comes from row four with
            // its March start.
            Assert.Equal(new DateTime(2020, 3, 1), Store.DateRanges.Single(d => d.ContactId == anna).StartDate);
        }

        [Fact]
        public async Task ProgressReachesListenersInOrderBeforeTheImportEnds()
        {
            Contact("anna@example.org");
            var seen = new List<ImportProgressChangedEventArgs>();
            // The handler may run on another thread, so seen is locked; delaying the first report
            // checks that later reports are neither lost nor reordered while a listener is slow.
            m_progress.ProgressChanged += (sender, e) =>
            {
                // a listener still busy with the first report, as a screen waiting for its UI thread
                if (seen.Count == 0)
                {
                    Thread.Sleep(200);
                }
                lock (seen)
                {
                    seen.Add(e);
                }
            };

            await Import(Csv("Anna,Alt,anna@example.org,New Corp,2020-01-01,,,,,,,,,,,,Research"));

            lock (seen)
            {
                Assert.NotEmpty(seen);
                // The last report must carry the same LastImportProgress instance, so it arrived
                // before Import returned.
                Assert.Same(m_progress.LastImportProgress, seen.Last().ImportProgress);
                // Zip pairs each report with its predecessor; each Message must extend the
                // previous one, so messages accumulate in order.
                Assert.All(seen.Skip(1).Zip(seen, (later, earlier) => later.Message.StartsWith(earlier.Message)), Assert.True);
            }
        }

        [Fact]
        public async Task CancelledImportStoresNothing()
        {
            Contact("anna@example.org");

            // The token is cancelled before the import starts.
            await Import(Csv("Anna,Alt,anna@example.org,New Corp,2020-01-01,,,,,,,,,,,,Research"), new CancellationToken(true));

            Assert.Equal(ImportResult.Cancel, m_progress.LastImportProgress.ImportResult);
            Assert.True(m_progress.LastImportProgress.IsFinish);
            Assert.Empty(Store.Companies);
            Assert.Empty(Store.DateRanges);
            // A single category is left, so the row's Research category was not added either.
            Assert.Single(Store.Categories);
        }
    }
}
