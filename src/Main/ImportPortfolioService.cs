/*
 * Imports project records from a CSV file: each row links a contact, found by email, and a
 * company, found or created by name, to a project keyed by its ticket id. The project is created
 * if none matches and updated otherwise. Process first checks that the three required columns are
 * present and that every other column names a known project custom field, then walks the rows
 * while reporting progress. Messages are collected as text and delivered through OnDone with a
 * success flag. A failed insert or update stops the import at that row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Client.Server;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Extension;
using PELDEBEX.ServerCluster.IM;
using PELDEBEX.ServerCluster.MetaData;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main;

public class ImportPortfolioService
{
    private static readonly ILogger s_logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()
        ?.DeclaringType);

    /// <summary>
    /// Raised with the sender, a success flag and the collected messages; it is not raised when
    /// Process gets a null table.
    /// </summary>
    public event DoneDlg? OnDone;

    public void ImportData(string filePath, IProgress<AsyncRequestProgress>? progress = null)
    {
        // The CSV utility has already shown any read error to the user.
        var data = CSVReaderUtils.GetData(filePath);

        Process(data, progress);
    }

    public void Process(DataTable dataTable, IProgress<AsyncRequestProgress>? progress)
    {
        // A null table ends the import silently, with no OnDone call and no progress report.
        if (dataTable == null) return;
        var results = new List<string>();
        var columnsMapping = new Dictionary<string, DataColumn>();
        var customColumns = new List<DataColumn>();
        try
        {
            foreach (DataColumn col in dataTable.Columns)
            {
                var columnName = col.ColumnName;
                // A later column with the same required name replaces the earlier one in the map,
                // and the earlier one is then neither mapped nor treated as custom.
                if (columnName.EqualsInvariant(nameof(ImportedProject.TicketId)))
                {
                    columnsMapping[nameof(ImportedProject.TicketId)] = col;
                }
                else if (columnName.EqualsInvariant(nameof(ImportedProject.Email)))
                {
                    columnsMapping[nameof(ImportedProject.Email)] = col;
                }
                else if (columnName.EqualsInvariant(nameof(ImportedProject.Company)))
                {
                    columnsMapping[nameof(ImportedProject.Company)] = col;
                }
                else
                {
                    customColumns.Add(col);
                }
            }

            // All three of TicketId, Email and Company must be present, or nothing is imported.
            if (columnsMapping.Count != 3)
            {
                results.Add(LanguageService.GetString(LanguageItem.S_TEMPLATE_MISSING_EXCEL));
                OnDone?.Invoke(this, false, results);
                return;
            }

            // The values are the column labels matched against the file, and the keys are the
            // extension property names written for each row later.
            var projectCustomFields = CustomFieldsHelper<ImportedProject>.GetCustomFields();
            var unknownCustomFields = new List<string>();
            foreach (var col in customColumns)
                if (!projectCustomFields.Values.ToList().Exists(s => s.EqualsInvariant(col.ColumnName)))
                    unknownCustomFields.Add(col.ColumnName);

            // Every unknown column is reported together, and the import stops before touching any
            // row.
            if (unknownCustomFields.Count != 0)
            {
                results.Add(LanguageService.GetString(LanguageItem.S_UNKNOW_COLUMNS_EXCEL));
                results.AddRange(unknownCustomFields);
                OnDone?.Invoke(this, false, results);
                return;
            }

            var total = dataTable.Rows.Count;
            var index = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                // Reported before the row is handled, with a zero-based count for the bar and a
                // one-based row number for the text.
                progress?.Report(new AsyncRequestProgress(AsyncRequestStatus.Running, index, total,
                    LanguageService.GetString(LanguageItem.S_PROCESSING_FOR_EACH_RECORD, nameof(PELDEBEX_NEW), index + 1,
                        total)));
                index++;
                // Cells are cast to string, so a cell that is not a string throws and ends the
                // import through the outer catch.
                var ticketId = (string)row[columnsMapping[nameof(ImportedProject.TicketId)]];
                var email = (string)row[columnsMapping[nameof(ImportedProject.Email)]];
                var companyName = (string)row[columnsMapping[nameof(ImportedProject.Company)]];

                var contactId = ContactDB.GetContactIdFromDefaultEmailAddress(email);

                // An unknown email only adds a message and skips the row, and the import goes on.
                if (contactId == Guid.Empty)
                {
                    results.Add(LanguageService.GetString(LanguageItem.S_CONTACT_NOT_EXIST, email));
                    continue;
                }

                var companyIds = CompanyDB.GetCompaniesFromName(companyName);
                // When no company has that name, one is created; only the first matching id is
                // used for every link below.
                if (companyIds.Count == 0)
                {
                    var companyLongNew = GetNewCompanyLong(companyName);
                    var companyIdNew = CompanyDB.Insert(this, companyLongNew);
                    companyIds.Add(companyIdNew);
                }

                // Matches the stored form written by GetNewProjectLong, so ticket 123 becomes
                // @123-V.
                var compareKey = "@" + ticketId + "-V";
                var projectFound = ServerProvider.Server.ProjectDB.ProjectFromTicketId(compareKey);
                if (projectFound is not null)
                {
                    // The ticket message is informational. The existing project still gets the
                    // contact and company as participants, a primary company-contact relation and
                    // the row's custom values.
                    results.Add(LanguageService.GetString(LanguageItem.S_TICKET_ID_EXIST, ticketId));
                    var projectLong = ServerProvider.Server.ProjectDB.Read(projectFound.Id);
                    ProjectDB.InsertProjectParticipant(new ProjectItem(projectFound), new ContactItem(contactId), true);
                    ProjectDB.InsertProjectParticipant(new ProjectItem(projectFound), new CompanyItem(companyIds[0]),
                        true);
                    EntityRelationDB.Insert(this,
                        new EntityRelationItem(EntityType.Company, companyIds[0], EntityType.Contact, contactId,
                            EntityRelationType.Primary));

                    foreach (var col in customColumns)
                    {
                        var value = (string)row[col];
                        // The earlier check guarantees each custom column matches a label, so its
                        // key names the extension property that receives the text value.
                        var meta = projectCustomFields.FirstOrDefault(p => p.Value.EqualsInvariant(col.ColumnName));
                        var propName = meta.Key;
                        projectLong.Extension.Extensions[propName] = value;
                    }

                    try
                    {
                        // A failed update stops the whole import, and rows already written are not
                        // undone here.
                        ProjectDB.Update(this, projectLong);
                    }
                    catch (Exception ex)
                    {
                        s_logger.LogError(ex, "# ImportService.Process.Update Error:");
                        results.Add(LanguageService.GetString(LanguageItem.S_UPDATE_COMPANY_FAIL,
                            projectLong.Project.Name));
                        OnDone?.Invoke(this, false, results);
                        return;
                    }

                    continue;
                }

                // A new project starts with every project meta set to null, and the row's custom
                // values then overwrite those it names.
                var projectLongNew = GetNewProjectLong(contactId, companyIds, ticketId);
                foreach (var col in customColumns)
                {
                    var value = (string)row[col];
                    var meta = projectCustomFields.FirstOrDefault(p => p.Value.EqualsInvariant(col.ColumnName));
                    var propName = meta.Key;
                    projectLongNew.Extension.Extensions[propName] = value;
                }

                try
                {
                    // The relation is inserted after the project, and a failure in either stops
                    // the import with the project name in the message.
                    ProjectDB.Insert(this, projectLongNew);

                    EntityRelationDB.Insert(this,
                        new EntityRelationItem(EntityType.Company, companyIds[0], EntityType.Contact, contactId,
                            EntityRelationType.Primary));
                }
                catch (Exception ex)
                {
                    s_logger.LogError(ex, "# ImportService.Process.Insert Error:");
                    results.Add(
                        LanguageService.GetString(LanguageItem.S_CREATE_COMPANY_FAIL, projectLongNew.Project.Name));
                    OnDone?.Invoke(this, false, results);
                    return;
                }
            }

            // Success is reported even when rows were skipped; skipped rows show up only as
            // messages in the results.
            OnDone?.Invoke(this, true, results);
            progress?.Report(new AsyncRequestProgress(AsyncRequestStatus.Running, index, total,
                LanguageItem.S_CREATE_COMPANY_PORTFOLIO_DONE));
        }
        catch (Exception exception)
        {
            // Any unexpected error, including a bad cell cast, is logged and its message is passed
            // to OnDone as a failure.
            s_logger.LogError(exception, "# ImportService.Process Error:");
            results.Add(exception.Message);
            OnDone?.Invoke(this, false, results);
        }
    }

    /// <summary>
    /// Builds a new project owned by the logged-in user, with no status, priority or type and all
    /// edits allowed. Its members are the contact and the first company, and its extension holds
    /// every project meta with no value.
    /// </summary>
    private ProjectLong GetNewProjectLong(Guid contactId, IList<Guid> companyIds, string ticketId)
    {
        var projectLongNew = new ProjectLong
        {
            Project = new Project
            {
                OwnerId = Global.Global.LoginUserId,
                Status = Guid.Empty,
                Priority = Guid.Empty,
                TicketId = "@" + ticketId + "-V",
                Name = ticketId
            },
            OwnerEntity = new Entity(EntityType.User, Global.Global.LoginUserId)
        };
        projectLongNew.Project.TypeId = Guid.Empty;
        projectLongNew.Project.AllowEditStatus = true;
        projectLongNew.Project.AllowEditPercentComplete = true;
        projectLongNew.Project.AllowEditAll = true;

        // Every ItemPanel value except None is OR-ed in, so the project enables all the panels the
        // enum defines.
        foreach (ItemPanel enumValue in Enum.GetValues(typeof(ItemPanel)))
        {
            if (enumValue != ItemPanel.None)
            {
                projectLongNew.Project.AllowItemPanels |= enumValue;
            }
        }

        projectLongNew.MemberEntities = new Entity[2];
        projectLongNew.MemberEntities[0] = new Entity(EntityType.Contact, contactId);
        projectLongNew.MemberEntities[1] = new Entity(EntityType.Company, companyIds[0]);

        projectLongNew.ProjectMetas = CustomFieldsHelper<ImportedProject>.ProjectMetaFields;
        projectLongNew.Extension = new ProjectExtension();
        foreach (var customField in projectLongNew.ProjectMetas)
        {
            projectLongNew.Extension.Extensions[customField.Name] = null;
        }

        projectLongNew.Extension.IsRemoved = false;

        return projectLongNew;
    }

    /// <summary>
    /// Builds a new company owned by the logged-in user, with the configured default category if
    /// one is set, and an extension holding every company meta with no value.
    /// </summary>
    private CompanyLong GetNewCompanyLong(string companyName)
    {
        var result = new CompanyLong
        {
            Company = new Company { CompanyName = companyName, OwnerId = Global.Global.LoginUserId },
            OwnerEntity = new Entity(EntityType.User, Global.Global.LoginUserId)
        };
        var defaultCatId = PELDEBEX.Client.Config.CompanySettingConfig.InstanceOf().DefaultCategoryId;
        if (defaultCatId != Guid.Empty)
        {
            // Adds the default category only when the company has no category entity yet.
            if (result.BusinessEntities == null)
                result.BusinessEntities = new List<Entity>
                {
                    new(EntityType.Category, defaultCatId)
                };
            else if (result.BusinessEntities.Count(e => e.EntityType == EntityType.Category) == 0)
                result.BusinessEntities.Add(new Entity(EntityType.Category, defaultCatId));
        }

        result.CompanyMetas = CustomFieldsHelper<ImportedProject>.CompanyMetaFields;
        result.Extension = new CompanyExtension();
        foreach (var customField in result.CompanyMetas)
        {
            result.Extension.Extensions[customField.Name] = null;
        }

        result.Extension.IsRemoved = false;

        result.IMAccount = new IMAccount { EntityType = EntityType.Company };

        return result;
    }
}

/// <summary>
/// What the portfolio import counts in its progress text
/// </summary>
internal static class PELDEBEX_NEW
{
}
