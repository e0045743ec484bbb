/*
 * Drives the import wizard control directly. Tests set its combo and radio fields, hand it a
 * finished source through ImportDone, focus tree nodes and invoke button handlers by name, then
 * check button states, mappings and reported messages. One test checks that changing the source
 * type disables the mapping buttons, another that a column already mapped can be mapped to a
 * different target, and a third that an unreachable Outlook agent yields the cannot-read-file
 * message.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Microsoft.Extensions.DependencyInjection;
using PELDEBEX.Client.Config;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.Client.Outlook.Manager;
using PELDEBEX.Utils.DependencyInjection;
using Xunit;

namespace Import.Tests
{
    /// <summary>
    /// The import wizard's screen: a source arrives as the readers hand it in (ImportDone), the buttons are clicked.
    /// </summary>
    public class WizardTests : ImportTestBase
    {
        /// <summary>
        /// Index of the Outlook folders option in the data source radio group.
        /// </summary>
        private const int OutlookFolders = 2;

        private static void Focus(CtrlImportWizard wizard, string tree, int index)
        {
            TreeList list = Field<TreeList>(wizard, tree);
            // FocusNode is non-public on TreeList, so it is reached by reflection to focus a node
            // the way a click would.
            typeof(TreeList).GetMethod("FocusNode", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { list.Nodes[index] });
        }

        [Fact]
        public void ChangingTheTypeClosesTheMappingOfTheOpenedSource()
        {
            using (var wizard = new CtrlImportWizard())
            {
                // ImportDone gets a sender, a success flag and the table, the same shape a reader
                // delivers, so the wizard takes the CSV table as its opened source.
                Call(wizard, "ImportDone", wizard, true, ReadCsv("First,Last", "Anna,Meyer"));
                Assert.True(Field<SimpleButton>(wizard, "m_btnSaveMapping").Enabled);

                // Choosing another type closes the opened source's mapping, which is expected to
                // disable the save, load and add buttons.
                Field<ComboBoxEdit>(wizard, "m_cmbSrcType").SelectedIndex = 2;

                Assert.All(new[] { "m_btnSaveMapping", "m_btnLoadMapping", "m_btnAdd" },
                    button => Assert.False(Field<SimpleButton>(wizard, button).Enabled));
            }
        }

        [Fact]
        public void OutlookColumnMappedElsewhereCanBeMappedAgain()
        {
            using (var wizard = new CtrlImportWizard())
            {
                Field<RadioGroup>(wizard, "m_cmbDataSrc").SelectedIndex = OutlookFolders;
                Call(wizard, "ImportDone", wizard, true, ReadCsv("Title,CompanyName", "Dr.,Acme"));
                // With the Outlook source, the CompanyName column is listed under the company
                // entity in the source tree.
                Assert.Equal(EntityName.Company, Field<TreeList>(wizard, "m_treSrc").Nodes[1][0]);

                // Columns 1 and 0 are added in turn; then column 1 is added again onto destination
                // node 1, and that second mapping must succeed without any message.
                Focus(wizard, "m_treSrc", 1);
                Call(wizard, "m_btnAdd_Click", wizard, EventArgs.Empty);
                Focus(wizard, "m_treSrc", 0);
                Call(wizard, "m_btnAdd_Click", wizard, EventArgs.Empty);
                Focus(wizard, "m_treSrc", 1);
                Focus(wizard, "m_treDest", 1);
                Call(wizard, "m_btnAdd_Click", wizard, EventArgs.Empty);

                Assert.Empty(Messages);
                TreeListNode[] dest = { Field<TreeList>(wizard, "m_treDest").Nodes[0], Field<TreeList>(wizard, "m_treDest").Nodes[1] };
                // In the end, destination node 0 carries Title and node 1 carries CompanyName.
                Assert.Equal(new[] { "Title", "CompanyName" }, dest.Select(n => ((Property)n.Tag).MappedColumn));
            }
        }

        private class UnreachableAgent : IOutlookAgentAddressService
        {
            /// <summary>
            /// Returns a mailbox address the reader is expected to fail on.
            /// </summary>
            public string GetOutlookAgentUrlAddress() => "missing-mailbox.json";
        }

        [Fact]
        public void UnreachableOutlookAgentIsReported()
        {
            // The failing agent address and the profile service are registered before the wizard
            // is created, so opening the Outlook source uses them.
            ApplicationDependencyInjection.Register(services => services
                .AddSingleton<IOutlookAgentAddressService, UnreachableAgent>()
                .AddSingleton<IOutlookProfileService, OutlookProfileService>());
            using (var wizard = new CtrlImportWizard())
            {
                Field<RadioGroup>(wizard, "m_cmbDataSrc").SelectedIndex = OutlookFolders;

                Call(wizard, "m_btnOpen_Click", wizard, EventArgs.Empty);
                // Pumps the message loop for at most 500 rounds of 10 ms, about five seconds, so
                // the reader's failure can reach the UI thread; it stops as soon as a message
                // arrives.
                for (int wait = 0; wait < 500 && Messages.Count == 0; wait++)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            // Exactly one message is expected, the CANN_READ_FILE text.
            Assert.Equal(new[] { PELDEBEX.Client.Language.LanguageService.GetString("CANN_READ_FILE") }, Messages);
        }
    }
}
