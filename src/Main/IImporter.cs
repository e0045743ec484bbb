/*
 * Declares the import options and outcomes, the progress and completion callbacks, and an importer
 * contract that registers properties by type, imports a DataTable under an ImportParam and reports
 * through events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.Client.Import.Main
{
    public enum InsertOption { Both, Company, Contact, None };

    public enum ContactImportOption { Merge, Update, Keep };

    /// <summary>
    /// As a flags enum, Both equals Contact | Company (1 | 2 = 3), so a bitwise test of Both
    /// against either value matches.
    /// </summary>
    [Flags]
    public enum ContactLinkOption { Contact = 1, Company = 2, Both = 3 };

    [Serializable]
    public enum ImportResult { Success, Error, Cancel };

    [Serializable]
    public enum MessageType { Info, Warn, Error };

    public delegate void ProgressDlg(object sender, long curValue, long minValue, long maxValue, string message);

    public delegate void DoneDlg(object sender, bool ifSuccessful, List<string> errors);

    public interface IImporter
    {
        Property AddProperty(Type propertyType);

        Property[] GetProperties();

        void ImportData(DataTable data, ImportParam importParam);

        event ProgressDlg OnProgress;
        event DoneDlg OnDone;
    }
}
