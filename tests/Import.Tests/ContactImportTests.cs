/*
 * Tests the contact import: CSV text is read into a table, columns are mapped to ImportedContact
 * property paths through s_mapping, and Import stores contacts, companies, categories and their
 * relations, which the tests read back from Store. Importing the same person twice checks how
 * ImportParam's ImportOption, duplicate flags and LinkOption decide what happens to an existing
 * match and who gets a category. The last test saves a column mapping to a file with MappingHelper
 * and loads it into a fresh property tree for comparison.
 */
using System.Linq;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Object;
using Xunit;

namespace Import.Tests
{
    public class ContactImportTests : ImportTestBase
    {
        /// <summary>
        /// Pairs an ImportedContact property path with a CSV header; dotted paths reach into
        /// collection items, and the cf_department entry lands in the contact's Extensions, as the
        /// first test checks.
        /// </summary>
        private static readonly (string, string)[] s_mapping =
        {
            ("FirstName", "First"), ("LastName", "Last"), ("Comment", "Note"), ("JobTitle", "Job"),
            ("EmailAddresses.EmailAddress", "Email"), ("PhoneNumbers.PhoneNumber", "Phone"),
            ("Companies.Company", "Company"), ("Categories.Category", "Category"), ("PostAddresses.City", "City"),
            ("cf_department", "Department"),
        };

        /// <summary>
        /// Column order differs from s_mapping; every row below supplies all ten fields in this
        /// order.
        /// </summary>
        private const string Header = "First,Last,Email,Phone,Company,Category,City,Department,Note,Job";

        private ContactLong Contact(string lastName)
        {
            // Single throws unless exactly one stored contact has this last name.
            return Store.Contacts.Single(c => c.Contact.LastName == lastName);
        }

        [Fact]
        public void ContactsAndCompaniesFromCsvLandInTheServer()
        {
            // The third row holds only a company and gives a company with no contact; the fourth
            // has an invalid email, which is dropped while the contact is still created and no
            // error is returned.
            var table = ReadCsv(Header,
                "Anna,Meyer,anna@example.org,+49 30 1234567,Acme,Customers,Berlin,Sales,,",
                "Bernd,Huber,bernd@example.org,,Acme,,Hamburg,,,",
                ",,,,Globex,,,,,",
                "Carla,Roth,not-an-email,,,,,,,");

            var errors = Import<ImportedContact>(table, new ImportParam(), s_mapping);

            Assert.Empty(errors);
            Assert.Equal(new[] { "Huber", "Meyer", "Roth" }, Store.Contacts.Select(c => c.Contact.LastName).OrderBy(n => n));
            Assert.Equal(new[] { "Acme", "Globex" }, Store.Companies.Select(c => c.Company.CompanyName).OrderBy(n => n));
            ContactLong anna = Contact("Meyer");
            Assert.Equal("anna@example.org", anna.EmailAddresses.Single().Email);
            Assert.Single(anna.PhoneNumbers);
            Assert.Equal("Berlin", anna.PostAddresses.Single().City);
            Assert.Equal("Sales", anna.Extension.Extensions["cf_department"]);
            Assert.Empty(Contact("Roth").EmailAddresses);
            var acme = Store.Companies.Single(c => c.Company.CompanyName == "Acme").Company.Id;
            Assert.True(Related(EntityType.Company, acme, EntityType.Contact, anna.Contact.Id));
            Assert.True(Related(EntityType.Company, acme, EntityType.Contact, Contact("Huber").Contact.Id));
            var customers = Store.Categories.Single(c => c.Name == "Customers");
            // A category named in a row is created directly under the category root.
            Assert.Equal(Store.CategoryRootId, customers.ParentId);
            Assert.True(Related(EntityType.Category, customers.Id, EntityType.Contact, anna.Contact.Id));
            // With the default ImportParam the category goes to both the contact and its company;
            // LinkOption narrows this in a later test.
            Assert.True(Related(EntityType.Category, customers.Id, EntityType.Company, acme));
        }

        /// <summary>
        /// Imports the same name and email twice with a different phone, comment and job title,
        /// passing option only to the second run, and returns that run's errors.
        /// </summary>
        private System.Collections.Generic.List<string> ImportTwice(ContactImportOption option)
        {
            Import<ImportedContact>(ReadCsv(Header, "Anna,Meyer,anna@example.org,111,,,,,first,"), new ImportParam(), s_mapping);
            return Import<ImportedContact>(ReadCsv(Header, "Anna,Meyer,anna@example.org,222,,,,,second,CEO"),
                new ImportParam { ImportOption = option }, s_mapping);
        }

        [Fact]
        public void MergeAddsToTheExistingContact()
        {
            // Merge adds the new phone, appends the comment after a CRLF, and keeps the empty job
            // title even though the second row has one.
            Assert.Empty(ImportTwice(ContactImportOption.Merge));

            ContactLong anna = Contact("Meyer");
            Assert.Equal(new[] { "111", "222" }, anna.PhoneNumbers.Select(p => p.FullNumber.Trim()).OrderBy(n => n));
            Assert.Equal("first\r\nsecond", anna.Contact.Comment);
            Assert.True(string.IsNullOrEmpty(anna.Contact.JobTitle));
        }

        [Fact]
        public void UpdateReplacesTheExistingContact()
        {
            // Update replaces phones and comment with the second row's values and takes its job
            // title.
            Assert.Empty(ImportTwice(ContactImportOption.Update));

            ContactLong anna = Contact("Meyer");
            Assert.Equal("222", anna.PhoneNumbers.Single().FullNumber.Trim());
            Assert.Equal("second", anna.Contact.Comment);
            Assert.Equal("CEO", anna.Contact.JobTitle);
        }

        [Fact]
        public void KeepLeavesTheExistingContactAndLogsTheRow()
        {
            // Keep leaves the stored contact untouched and reports the skipped row as one error.
            Assert.Single(ImportTwice(ContactImportOption.Keep));

            ContactLong anna = Contact("Meyer");
            Assert.Equal("111", anna.PhoneNumbers.Single().FullNumber.Trim());
            Assert.Equal("first", anna.Contact.Comment);
        }

        [Fact]
        public void DuplicatesAreFoundByNameUnlessAllowed()
        {
            // The row has no email; with default params the repeated import adds neither a contact
            // nor a company.
            var row = new[] { Header, "Dora,Klein,,,Initech,,,,," };
            Import<ImportedContact>(ReadCsv(row), new ImportParam(), s_mapping);
            Import<ImportedContact>(ReadCsv(row), new ImportParam(), s_mapping);
            Assert.Single(Store.Contacts);
            Assert.Single(Store.Companies);

            // Both allow flags let the third run add a second contact and a second company with
            // the same names.
            Import<ImportedContact>(ReadCsv(row), new ImportParam { AllowDuplicateContact = true, AllowDuplicateCompany = true }, s_mapping);
            Assert.Equal(2, Store.Contacts.Count);
            Assert.Equal(2, Store.Companies.Count);
        }

        [Fact]
        public void LinkOptionDecidesWhoGetsTheCategory()
        {
            // LinkOption.Contact gives the category to the contact only, LinkOption.Company to the
            // company only; the assertions below check both sides.
            Import<ImportedContact>(ReadCsv(Header, "Emil,Graf,,,Umbrella,Partners,,,,"),
                new ImportParam { LinkOption = ContactLinkOption.Contact }, s_mapping);
            Import<ImportedContact>(ReadCsv(Header, "Fritz,Lang,,,Hooli,Suppliers,,,,"),
                new ImportParam { LinkOption = ContactLinkOption.Company }, s_mapping);

            var partners = Store.Categories.Single(c => c.Name == "Partners").Id;
            var suppliers = Store.Categories.Single(c => c.Name == "Suppliers").Id;
            var umbrella = Store.Companies.Single(c => c.Company.CompanyName == "Umbrella").Company.Id;
            var hooli = Store.Companies.Single(c => c.Company.CompanyName == "Hooli").Company.Id;
            Assert.True(Related(EntityType.Category, partners, EntityType.Contact, Contact("Graf").Contact.Id));
            Assert.False(Related(EntityType.Category, partners, EntityType.Company, umbrella));
            Assert.False(Related(EntityType.Category, suppliers, EntityType.Contact, Contact("Lang").Contact.Id));
            Assert.True(Related(EntityType.Category, suppliers, EntityType.Company, hooli));
        }

        [Fact]
        public void SavedMappingLoadsBackOntoTheProperties()
        {
            // Adding the phone type again creates a second phone property, which the mapping below
            // reaches as PhoneNumbers2 for a Mobile column.
            var saved = new EntityReflectionHelper<ImportedContact>();
            saved.AddProperty(typeof(ImportPhoneNumber));
            Map(saved.GetProperties(), ("FirstName", "First"), ("EmailAddresses.EmailAddress", "Email"), ("PhoneNumbers2.PhoneNumber", "Mobile"));
            // Besides mapped columns, a fixed MappedValue on an inner property must survive the
            // round trip.
            saved.GetProperties().Single(p => p.FullName == "EmailAddresses").InnerProperties.Single(p => p.Name == "Value").MappedValue = "Private";
            string file = WriteFile("contacts.mapping", string.Empty);
            MappingHelper.Save(file, saved.GetProperties());

            var loaded = new EntityReflectionHelper<ImportedContact>();
            loaded.AddProperty(typeof(ImportPhoneNumber));
            MappingHelper.Load(file, loaded.GetProperties());

            // Comparing the flattened descriptions checks every top-level and inner column and
            // fixed value at once.
            Assert.Equal(Describe(saved.GetProperties()), Describe(loaded.GetProperties()));
            Assert.Equal("Mobile", loaded.GetProperties().Single(p => p.FullName == "PhoneNumbers2").InnerProperties.Single(p => p.Name == "PhoneNumber").MappedColumn);
        }

        private static string[] Describe(Property[] properties)
        {
            // Lists each property followed by its inner properties, treating null InnerProperties
            // as none, as path=column/value strings.
            return properties.SelectMany(p => new[] { p }.Concat(p.InnerProperties ?? new Property[0]))
                .Select(p => p.FullName + "=" + p.MappedColumn + "/" + p.MappedValue).ToArray();
        }
    }
}
