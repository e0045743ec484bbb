/*
 * Holds one task read from an import source: subject, type, description, status, priority, start
 * and due dates, and completion as a decimal. Add discards every list passed to it, so a task
 * carries no categories or other collections. Import hands the task to Importer.InsertTask without
 * the categories map, and ReportError names the task by its subject.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Proxy.ServiceAgent;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main
{
    public class ImportedTask:BaseImportedEntity
    {
        #region Property

        private string _Subject;

        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        private string _Type;

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        private string _Status;

        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        private string _Priority;

        public string Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        private DateTime  _StartDate;

        public DateTime  StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }

        private DateTime _DueDate;

        public DateTime DueDate
        {
            get { return _DueDate; }
            set { _DueDate = value; }
        }

        private decimal _PercentComplete;

        public decimal PercentComplete
        {
            get { return _PercentComplete; }
            set { _PercentComplete = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Text fields start empty and completion at 0; both dates are not set here and so keep
        /// DateTime.MinValue.
        /// </summary>
        public ImportedTask()
        {
            Subject = string.Empty;
            Type = string.Empty;
            Description = string.Empty;
            Status = string.Empty;
            Priority = string.Empty;
            PercentComplete = 0;
        }
        #endregion

        #region Method

        /// <summary>
        /// The body is empty, so lists passed to a task are dropped and its ToString and Import
        /// never see them.
        /// </summary>
        public override void Add(object list)
        {
           
        }

        /// <summary>
        /// Labels each field: subject "Call", empty description, status "Open" and priority "High"
        /// give "Subject:Call Description: Status:Open Priority:High".
        /// </summary>
        public override string ToString()
        {
            string outStr = "Subject:" + Subject + " Description:" + Description + " Status:" + Status + " Priority:" + Priority;

            return outStr;
        }

        /// <summary>
        /// The categories parameter is required by the base signature but is neither passed on nor
        /// changed; only the errors list reaches InsertTask.
        /// </summary>
        public override bool Import(ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            return Importer.InsertTask(this, importParam, ref errors) != Guid.Empty;
        }
        #endregion

        /// <summary>
        /// Takes the type name from Config.ItemName.Task rather than Config.EntityName, and uses
        /// the subject as the task's name.
        /// </summary>
        public override string ReportError()
        {
            string message = Language.LanguageService.GetString("$Error_AddItemFormat",
                new object[] { PELDEBEX.Client.Config.ItemName.Task.ToLower(), Subject });

            return message;
        }

    }
}
