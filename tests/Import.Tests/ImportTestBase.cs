using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.Client.Outlook.Manager;
using PELDEBEX.Client.Server;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Utils.DependencyInjection;
using Xunit;

namespace Import.Tests
{
    /// <summary>
    /// Starts each test as the host does: the server's data file loaded, the user logged in, the services
    /// registered; message boxes are recorded instead of shown.
    /// </summary>
    public abstract class ImportTestBase : IDisposable
    {
        protected readonly List<string> Messages = new List<string>();
        /// <summary>
        /// A folder unique to the test instance, removed with its files in Dispose.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "import-tests-" + Guid.NewGuid().ToString("N"));

        protected ImportTestBase()
        {
            Directory.CreateDirectory(m_folder);
            // xUnit creates a new instance per test, so every test starts from a freshly loaded
            // data file.
            ServerProvider.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerData.json"));
            PELDEBEX.Client.Global.Global.LoginUserId = ServerProvider.LoginUserId;
            ApplicationDependencyInjection.Register(services => services
                .AddSingleton<IOutlookAgentAddressService, OutlookAgentAddressService>()
                .AddSingleton<IOutlookProfileService, OutlookProfileService>()
                .AddSingleton<IOutlookContactService, OutlookContactService>()
                .AddSingleton<IOutlookTaskService, OutlookTaskService>());
            // Records the text and answers OK, so code waiting on a confirmation carries on as if
            // the user had clicked it.
            PELDEBEXMessageBox.ShowHandler = (text, caption, buttons, icon) =>
            {
                Messages.Add(text);
                return DialogResult.OK;
            };
        }

        protected static ServerData Store => DataStore.Data;

        /// <summary>
        /// Whether the store relates the two entities, in either direction
        /// </summary>
        protected static bool Related(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId)
        {
            return Store.Relations.Any(r => (r.LeftType == leftType && r.LeftId == leftId && r.RightType == rightType && r.RightId == rightId)
                || (r.LeftType == rightType && r.LeftId == rightId && r.RightType == leftType && r.RightId == leftId));
        }

        protected string WriteFile(string name, string content)
        {
            string path = Path.Combine(m_folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        protected string CsvFile(params string[] lines)
        {
            // A new name per call, so one test can write several files. Lines are joined with CRLF
            // and there is no trailing line break.
            return WriteFile(Guid.NewGuid().ToString("N") + ".csv", string.Join("\r\n", lines));
        }

        protected DataTable ReadCsv(params string[] lines)
        {
            return CSVReaderUtils.GetData(CsvFile(lines));
        }

        /// <summary>
        /// Maps columns onto properties by their full names ("FirstName", "EmailAddresses.EmailAddress") and runs the
        /// import as the wizard's Start does; returns the import's errors.
        /// </summary>
        protected static List<string> Import<T>(DataTable table, ImportParam param, params (string property, string column)[] mapping)
            where T : BaseImportedEntity, new()
        {
            var helper = new EntityReflectionHelper<T>();
            Map(helper.GetProperties(), mapping);
            return Import(helper, table, param);
        }

        protected static void Map(Property[] properties, params (string property, string column)[] mapping)
        {
            foreach (var (property, column) in mapping)
            {
                // Top-level and inner properties are searched together. Single makes a misspelt or
                // ambiguous name fail the test at once.
                Property found = properties.Concat(properties.Where(p => p.HasInnerProperties).SelectMany(p => p.InnerProperties))
                    .Single(p => p.FullName == property);
                found.MappedColumn = column;
            }
        }

        protected static List<string> Import<T>(EntityReflectionHelper<T> helper, DataTable table, ImportParam param)
            where T : BaseImportedEntity, new()
        {
            List<string> errors = null;
            bool success = false;
            using (var done = new ManualResetEventSlim())
            {
                helper.OnDone += (sender, ok, result) =>
                {
                    success = ok;
                    errors = result;
                    done.Set();
                };
                // OnDone may fire on another thread. The wait bounds it to 60 seconds instead of
                // hanging.
                helper.ImportData(table, param ?? new ImportParam());
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the import did not finish");
            }

            // Only a finished, successful import returns its error list. A failed one fails the
            // test here.
            Assert.True(success);
            return errors;
        }

        /// <summary>
        /// A control's private field, as the designer declares it
        /// </summary>
        protected static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        /// <summary>
        /// A private method of the owner's type, as its event handlers and workers call it
        /// </summary>
        protected static void Call(object owner, string name, params object[] args)
        {
            owner.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }

        public void Dispose()
        {
            // Restores the real message box so later code outside these tests shows dialogs again.
            PELDEBEXMessageBox.ShowHandler = MessageBox.Show;
            Directory.Delete(m_folder, true);
        }
    }
}
