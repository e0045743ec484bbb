/*
 * Reads a CSV file and, for each row, links a project to a named child category of a given parent.
 * The category is created when no child with that name exists. The project, every Child task and
 * every Child contact of it are linked to that category. OnDone is raised once: with false and a
 * message when the two required columns are not both found or an exception occurs, otherwise with
 * true and one message per project that could not be found. Progress is reported before each row
 * and once more after the loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Global;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main;

public class ImportCategoryService
{
    private static readonly Microsoft.Extensions.Logging.ILogger s_logger = AppLogger.CreateLogger(
        System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Delegate invoke when onDone
    /// </summary>
    public event DoneDlg OnDone;

    /// <summary>
    /// Import
    /// </summary>
    public void ImportData(string filePath, Guid parentCategoryId, IProgress<AsyncRequestProgress> progress = null)
    {
        // If GetData returns null, Process returns without raising OnDone or reporting progress.
        DataTable data = CSVReaderUtils.GetData(filePath);
        Process(data, parentCategoryId, progress);
    }

    /// <summary>
    /// Process
    /// </summary>
    public void Process(DataTable dataTable, Guid parentCategoryId, IProgress<AsyncRequestProgress> progress)
    {
        if (dataTable == null)
        {
            return;
        }
        List<string> errors = new List<string>();
        // Keyed by the required column names. A second column that matches the same name
        // overwrites the first, so the count stays at two.
        Dictionary<string, DataColumn> columns = new Dictionary<string, DataColumn>();
        try
        {
            foreach (DataColumn column in dataTable.Columns)
            {
                string columnName = column.ColumnName;
                if (StringUtils.EqualsInvariant(columnName, StringTable.Get(13088)))
                {
                    columns[StringTable.Get(13088)] = column;
                }
                else if (StringUtils.EqualsInvariant(columnName, StringTable.Get(13120)))
                {
                    columns[StringTable.Get(13120)] = column;
                }
            }
            // Both required columns must be present, and any other columns are ignored; with only
            // one of them found, the count is 1 and the import stops with a failure.
            if (columns.Count != 2)
            {
                errors.Add(Language.LanguageService.GetString(StringTable.Get(13150)));
                OnDone?.Invoke(this, false, errors);
                return;
            }
            int count = dataTable.Rows.Count;
            int index = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                if (progress != null)
                {
                    // The reported value is zero-based and the message is one-based: with 3 rows
                    // the reports are 0/3, 1/3 and 2/3, then 3/3 after the loop.
                    progress.Report(new AsyncRequestProgress(AsyncRequestStatus.Running, index, count, Language.LanguageService.GetString(StringTable.Get(13266), new object[3]
                    {
                        StringTable.Get(13342),
                        index + 1,
                        count
                    })));
                }
                index++;
                // A DBNull cell fails this cast, and the outer catch then ends the whole import
                // with a failure.
                string projectNumber = (string)row[columns[StringTable.Get(13088)]];
                string categoryName = (string)row[columns[StringTable.Get(13120)]];
                // The search covers only the direct children of parentCategoryId, matched by name.
                CategoryItem categoryItem = Access.Cache.Shared.CategoryDB.ReadAll().Where((CategoryItem e) => e.ParentId == parentCategoryId).FirstOrDefault((CategoryItem e) => StringUtils.EqualsInvariant(e.Name, categoryName));
                // Insert returns the id of the newly created category, which is then used in place
                // of an existing one.
                Guid categoryId = ((categoryItem == null) ? Access.Cache.Shared.CategoryDB.Insert(this, GetCategory(categoryName, parentCategoryId)) : categoryItem.Id);
                // The lookup key is projectNumber wrapped between two table strings.
                string ticketId = StringTable.Get(13354) + projectNumber + StringTable.Get(13362);
                ProjectShort projectShort = ServerProvider.Server.ProjectDB.ProjectFromTicketId(ticketId);
                // An unknown project only adds a message and skips the row; a category created for
                // it above stays in place.
                if (projectShort == null)
                {
                    errors.Add(Language.LanguageService.GetString(StringTable.Get(13368), projectNumber));
                    continue;
                }
                // A Link relation from the category to the project, and below to each of the
                // project's Child tasks and contacts.
                Access.Cache.Shared.EntityRelationDB.Insert(this, new EntityRelationItem(EntityType.Category, categoryId, EntityType.Project, projectShort.Id, EntityRelationType.Link));
                foreach (Guid taskId in from e in ServerProvider.Server.EntityRelationDB.ListAllRelations(EntityType.Project, projectShort.Id, EntityType.Task, EntityRelationType.Child)
                                      select e.RightId)
                {
                    Access.Cache.Shared.EntityRelationDB.Insert(this, new EntityRelationItem(EntityType.Category, categoryId, EntityType.Task, taskId, EntityRelationType.Link));
                }
                foreach (Guid contactId in from e in ServerProvider.Server.EntityRelationDB.ListAllRelations(EntityType.Project, projectShort.Id, EntityType.Contact, EntityRelationType.Child)
                                       select e.RightId)
                {
                    Access.Cache.Shared.EntityRelationDB.Insert(this, new EntityRelationItem(EntityType.Category, categoryId, EntityType.Contact, contactId, EntityRelationType.Link));
                }
            }
            // Raised with true even when errors holds messages about projects that were not found,
            // and before the final progress report.
            OnDone?.Invoke(this, true, errors);
            if (progress != null)
            {
                progress.Report(new AsyncRequestProgress(AsyncRequestStatus.Running, index, count, StringTable.Get(13462)));
            }
        }
        catch (Exception exception)
        {
            // Rows handled before the exception keep their inserted relations; the messages
            // collected so far plus the exception message go out with false.
            s_logger.LogError(exception, StringTable.Get(13474));
            errors.Add(exception.Message);
            OnDone?.Invoke(this, false, errors);
        }
    }

    /// <summary>
    /// Builds a category under parentId, with both the owner id and the owner entity set to the
    /// logged-in user.
    /// </summary>
    private CategoryLong GetCategory(string name, Guid parentId)
    {
        CategoryLong categoryLong = new CategoryLong();
        Category category = new Category
        {
            Name = name,
            ParentId = parentId,
            OwnerId = Global.Global.LoginUserId
        };
        categoryLong.Category = category;
        categoryLong.OwnerEntity = new Entity(EntityType.User, Global.Global.LoginUserId);
        return categoryLong;
    }

    public delegate void ProgressDlg(object sender, long curValue, long minValue, long maxValue, string message);
}
