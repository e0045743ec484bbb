/*
 * Checks that OutlookConfigurationHandler reads the ContactField and TaskField elements inside
 * Contact into maps from id to value, and ignores a ContactField placed under another element.
 */
using System.Xml;
using PELDEBEX.Client.Import.Main;
using Xunit;

namespace Import.Tests
{
    public class OutlookConfigurationTests
    {
        [Fact]
        public void SectionHandlerReadsContactAndTaskFields()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<OutlookConfiguration><Contact>"
                + "<ContactField id=\"FirstName\" value=\"First name\" /><TaskField id=\"Subject\" value=\"Subject\" />"
                + "</Contact><Other><ContactField id=\"Ignored\" value=\"x\" /></Other></OutlookConfiguration>");

            // Create is called directly with the section's root element, with null for the parent
            // and context arguments.
            var config = (OutlookConfiguration)new OutlookConfigurationHandler().Create(null, null, doc.DocumentElement);

            Assert.Equal("First name", config.ContactFields["FirstName"]);
            Assert.Equal("Subject", config.TaskFields["Subject"]);
            Assert.False(config.ContactFields.ContainsKey("Ignored"));
        }
    }
}
