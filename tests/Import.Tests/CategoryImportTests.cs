/*
 * Tests the category import by giving ImportCategoryService small CSV files and checking which
 * categories and relations appear in Store. A further test checks that both import screens reject
 * a blank path and a missing file. The constructor inserts a default parent category, and Run
 * passes its id to ImportData. Run subscribes to OnDone before calling ImportData and takes the
 * success flag and messages from it, so the tests rely on OnDone having fired by the time
 * ImportData returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Import.Main;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using Xunit;
using static Import.Tests.PortfolioImportTests;

namespace Import.Tests
{
    /// <summary>
    /// The category import (FrmImportCategory's ImportCategoryService over the stand-in server).
    /// </summary>
    public class CategoryImportTests : ImportTestBase
    {
        /// <summary>
        /// Id of the parent that new categories are expected to sit under, as the first test
        /// asserts.
        /// </summary>
        private readonly Guid m_default;

        public CategoryImportTests()
        {
            // xUnit builds a fresh instance for each test, so every test gets its own default
            // category directly under the category root.
            m_default = ServerProvider.Server.CategoryDB.Insert(new CategoryLong
            {
                Category = new Category { Name = "Imported", ParentId = Store.CategoryRootId }
            });
        }

        [Fact]
        public void ImportLinksCategoryToProjectItsTasksAndContacts()
        {
            Guid contact = AddContact("anna@example.org");
            // The contact is a member entity of the project, so the import is expected to link the
            // category to it as well.
            Guid project = ServerProvider.Server.ProjectDB.Insert(new ProjectLong
            {
                Project = new Project { Name = "1001", TicketId = "@1001-V" },
                MemberEntities = { new Entity(EntityType.Contact, contact) }
            }).Project.Id;
            var task = new Task { Id = Guid.NewGuid(), Subject = "Kick-off" };
            ServerProvider.Server.TaskDB.Save(task);
            // A Child relation from project to task makes the task reachable from the project,
            // which is how it also gets the category.
            ServerProvider.Server.EntityRelationDB.Insert(new EntityRelation
            {
                LeftType = EntityType.Project, LeftId = project, RightType = EntityType.Task, RightId = task.Id, Type = EntityRelationType.Child
            });

            // Both rows name the same project with the category in two letter cases; Assert.Single
            // below requires the second row to reuse the first category, not add another.
            var (ok, messages) = Run("Project Number,Category Name", "1001,Gold", "1001,gold");

            Assert.True(ok);
            Assert.Empty(messages);
            Category gold = Assert.Single(Store.Categories, c => c.Name.Equals("gold", StringComparison.OrdinalIgnoreCase));
            Assert.Equal(m_default, gold.ParentId);
            Assert.True(Related(EntityType.Category, gold.Id, EntityType.Project, project));
            Assert.True(Related(EntityType.Category, gold.Id, EntityType.Task, task.Id));
            Assert.True(Related(EntityType.Category, gold.Id, EntityType.Contact, contact));
        }

        [Fact]
        public void FileWithoutBothColumnsIsRefused()
        {
            // The header says Category instead of Category Name, so the whole file is refused with
            // one message naming both required columns.
            var (ok, messages) = Run("Project Number,Category", "1001,Gold");

            Assert.False(ok);
            string message = Assert.Single(messages);
            Assert.Contains("Project Number", message);
            Assert.Contains("Category Name", message);
        }

        [Fact]
        public void UnknownProjectIsReported()
        {
            // An unknown project number does not fail the run: one message names it and no project
            // relation is written.
            var (ok, messages) = Run("Project Number,Category Name", "9999,Gold");

            Assert.True(ok);
            Assert.Contains("9999", Assert.Single(messages));
            Assert.DoesNotContain(Store.Relations, r => r.RightType == EntityType.Project);
        }

        [Fact]
        public void BothScreensRefuseAnEmptyPathAndAMissingFile()
        {
            // Each tuple gives a form type, its private path text box field and its private click
            // handler, reached by reflection because both are non-public.
            foreach (var (screen, path, button) in new[] { (typeof(FrmImportCategory), "txtFilePath", "btnImport_Click"), (typeof(FrmImportPortfolio), "txtFile", "btnImport_Click") })
            {
                using (var form = (System.Windows.Forms.Form)Activator.CreateInstance(screen))
                {
                    var text = (System.Windows.Forms.Control)screen.GetField(path, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    MethodInfo click = screen.GetMethod(button, BindingFlags.Instance | BindingFlags.NonPublic);
                    // A blank path, then a path that points at nothing because a suffix is
                    // appended to a freshly written file.
                    foreach (string file in new[] { " ", WriteFile("gone.csv", "") + ".missing" })
                    {
                        text.Text = file;
                        click.Invoke(form, new object[] { form, EventArgs.Empty });
                    }
                }
            }

            // Expects the first screen's two refusals followed by the same two from the second
            // screen.
            Assert.Equal(new[] { "Please choose a file to import.", "The file does not exist." }, Messages.GetRange(0, 2));
            Assert.Equal(Messages.GetRange(0, 2), Messages.GetRange(2, 2));
        }

        private (bool ok, List<string> messages) Run(params string[] lines)
        {
            bool? ok = null;
            List<string> messages = null;
            var service = new ImportCategoryService();
            service.OnDone += (sender, success, results) =>
            {
                ok = success;
                messages = results;
            };
            service.ImportData(CsvFile(lines), m_default);
            // Fails with a clear message if ImportData returned without raising OnDone.
            Assert.True(ok.HasValue, "the import did not report its end");
            return (ok.Value, messages);
        }
    }
}
