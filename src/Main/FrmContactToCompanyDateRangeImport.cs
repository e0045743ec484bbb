/*
 * Windows form that lets a user pick an Excel or CSV file and imports contact-to-company date
 * ranges from it in the background. The import button reads the file into a DataTable on a worker
 * thread and hands it to the import service, together with a shared progress object and a
 * cancellation token. Progress events are marshalled back to the form thread to update the bar and
 * the message box. Closing the form cancels the import and waits for it to stop before the form
 * really closes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Utils.Common;
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// Die Importmaske für Kontakt-Firmenbeziehungen
    /// </summary>
    [Module("Import.FrmImportDateRange", AllowMultipleInstances = false)]
    public class FrmContactToCompanyDateRangeImport : BaseForm
    {
        private readonly IFileDataService _fileDataService;
        private readonly IContactService _contactService;
        private readonly ICompanyService _companyService;
        private readonly IDateRangeService _dateRangeService;
        private readonly IRelationService _relationService;

        /// <summary>
        /// The import service reports into this object, and the form listens to its ProgressChanged
        /// event and reads its messages and LastImportProgress after a run.
        /// </summary>
        private readonly ContactToCompanyDateRangeImportProgress _progress;
        private IImportService _excelImportService;

        /// <summary>
        /// Set on each import start; OnClosing and OnProgressChanged check its status to tell
        /// whether a run is still going.
        /// </summary>
        private Task _importTask;
        /// <summary>
        /// One source serves the form's whole lifetime: it is cancelled on closing and disposed
        /// only once no import is running.
        /// </summary>
        private readonly System.Threading.CancellationTokenSource _cancellationTokenSource;

        private IContainer components;

        // UI-Steuerelemente
        private Button btnChooseFile;
        private Button btnImport;
        private CheckBox ckbErrorMessage;
        private Label lblFilename;
        private ProgressBar prbMain;
        private TextBox txtFilename;
        private TextBox txtMessage;

        public FrmContactToCompanyDateRangeImport()
        {
            _fileDataService = new FileDataService();
            _contactService = new ContactService();
            _companyService = new CompanyService();
            _dateRangeService = new DateRangeService();
            _relationService = new RelationService();
            _progress = new ContactToCompanyDateRangeImportProgress(10000);
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();

            // InitializeComponent must come first, because the following steps use the controls it
            // creates.
            InitializeComponent();
            InitializeForm();
            InitializeBindings();
            InitializeMessageEvent();
        }

        private void InitializeForm()
        {
            SuspendLayout();
            _progress.ProgressChanged += OnProgressChanged;

            btnImport.Enabled = false;
            txtMessage.ScrollBars = ScrollBars.Both;
            ResumeLayout();
            PerformLayout();
        }

        private void InitializeBindings()
        {
            // The import service receives the service instances created in the constructor.
            _excelImportService = new ContactToCompanyDateRangeImportService(
                _companyService,
                _contactService,
                _relationService,
                _dateRangeService);
        }

        private void InitializeMessageEvent()
        {
            btnChooseFile.Click += BtnChooseFile_Click;
            btnImport.Click += BtnImport_ClickAsync;
            ckbErrorMessage.CheckedChanged += CkbErrorMessage_CheckedChanged;
            txtFilename.TextChanged += TxtFilename_TextChanged;
        }

        private void TxtFilename_TextChanged(object sender, EventArgs e)
        {
            btnImport.Enabled = !string.IsNullOrWhiteSpace(txtFilename.Text);
        }

        private void CkbErrorMessage_CheckedChanged(object sender, EventArgs e)
        {
            // Switches between the error output and the full message log; because it reads
            // _progress, it also works after a run has ended.
            txtMessage.Text = ckbErrorMessage.Checked ? _progress.ErrorMessage : _progress.Message;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            _cancellationTokenSource.Cancel();

            if (_importTask != null && _importTask.Status == TaskStatus.Running)
            {
                // The import reports to this form's thread: close once it has stopped instead of blocking that thread
                e.Cancel = true;
                // Close runs again through BeginInvoke once the task finishes; on that pass the
                // task is no longer Running, so the source is disposed and the handler is removed
                // below.
                _importTask.ContinueWith(t => BeginInvoke(new Action(Close)));
                return;
            }

            _cancellationTokenSource.Dispose();
            _progress.ProgressChanged -= OnProgressChanged;
        }

        private void BtnChooseFile_Click(object sender, EventArgs e)
        {
            using OpenFileDialog oFile = new OpenFileDialog();
            oFile.Multiselect = false;
            oFile.Filter = "Alle(*.xls,*.xlsx,*.csv)|*.xls;*.xlsx;*.csv|XLS(*.xls,*.xlsx)|*.xls;*.xlsx|CSV(*.csv)|*.csv";

            if (oFile.ShowDialog() == DialogResult.OK)
            {
                txtFilename.Text = oFile.FileName;
            }
            else
            {
                // Cancelling the dialog clears the path, which disables the import button through
                // TxtFilename_TextChanged.
                txtFilename.Text = "";
            }
        }

        private async void BtnImport_ClickAsync(object sender, EventArgs e)
        {
            // Disabled during a run so a second import cannot start; it is enabled again after the
            // task ends or when the file check fails.
            btnImport.Enabled = false;
            ResetOnStart();

            if (!File.Exists(txtFilename.Text))
            {
                MessageBox.Show("Bitte wählen Sie ein gültiges Excel- oder CSV-Dateiformat aus!");
                btnImport.Enabled = true;
                return;
            }

            // The path is read here on the form thread, so the worker thread never touches the
            // TextBox.
            string fileName = txtFilename.Text;
            // Import runs and is waited on in a thread-pool thread, so awaiting _importTask keeps
            // the form responsive and resumes on the form thread to re-enable the button.
            _importTask = Task.Factory.StartNew(() => Import(fileName).Wait());
            await _importTask;

            btnImport.Enabled = true;
        }

        private void ResetOnStart()
        {
            prbMain.Value = 0;
            txtMessage.Clear();
            _progress.Init();
        }

        /// <summary>
        /// Failures in reading or importing are caught here and shown in a message box instead of
        /// faulting the task.
        /// </summary>
        private async Task Import(string fileName)
        {
            try
            {
                var dataTable = _fileDataService.GetDataFromFile(fileName);

                await _excelImportService.Import(dataTable, _progress, _cancellationTokenSource.Token);
                // The import service reports its outcome through the progress object; Cancel and
                // Error results are turned into exceptions so they reach the matching catch
                // blocks.
                if (_progress.LastImportProgress?.ImportResult == ImportResult.Cancel)
                    throw new OperationCanceledException();
                if (_progress.LastImportProgress?.ImportResult == ImportResult.Error)
                    throw new Exception(_progress.LastImportProgress.Message);

                // This code runs on the worker thread, so the message box is shown through Invoke
                // on the form thread.
                Invoke(new Action(() =>
                {
                    MessageBox.Show("Import erfolgreich abgeschlossen!");
                }));
            }
            catch (OperationCanceledException)
            {
                Invoke(new Action(() =>
                {
                    MessageBox.Show("Import wurde abgebrochen!");
                }));
            }
            catch (Exception ex)
            {
                Invoke(new Action(() =>
                {
                    MessageBox.Show("Beim Import ist ein Fehler aufgetreten: " + ex.Message);
                }));
            }
        }

        private void OnProgressChanged(object sender, ImportProgressChangedEventArgs e)
        {
            Invoke(new Action(() =>
            {
                // While the task is running only the summaries are shown; once it has finished,
                // the full message or error text replaces them.
                if (_importTask.Status == TaskStatus.Running)
                {
                    prbMain.Value = e.ImportProgress?.Percent ?? 0;
                    txtMessage.Text = ckbErrorMessage.Checked ? e.ErrorMessageSummary : e.MessageSummary;
                }
                else
                {
                    prbMain.Value = e.ImportProgress?.Percent ?? 0;
                    txtMessage.Text = ckbErrorMessage.Checked ? e.ErrorMessage : e.Message;
                }
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmContactToCompanyDateRangeImport));
            lblFilename = new Label();
            txtFilename = new TextBox();
            btnChooseFile = new Button();
            btnImport = new Button();
            prbMain = new ProgressBar();
            txtMessage = new TextBox();
            ckbErrorMessage = new CheckBox();
            SuspendLayout();
            // 
            // lblFilename
            // 
            lblFilename.AutoSize = true;
            lblFilename.Location = new Point(12, 9);
            lblFilename.Name = "lblFilename";
            lblFilename.Size = new Size(52, 13);
            lblFilename.TabIndex = 0;
            lblFilename.Text = "Dateiname";
            // 
            // txtFilename
            // 
            txtFilename.Location = new Point(84, 6);
            txtFilename.Name = "txtFilename";
            txtFilename.Size = new Size(379, 21);
            txtFilename.TabIndex = 1;
            // 
            // btnChooseFile
            // 
            btnChooseFile.Location = new Point(462, 5);
            btnChooseFile.Name = "btnChooseFile";
            btnChooseFile.Size = new Size(66, 23);
            btnChooseFile.TabIndex = 2;
            btnChooseFile.Text = "Auswahl";
            btnChooseFile.UseVisualStyleBackColor = true;
            // 
            // btnImport
            // 
            btnImport.Location = new Point(576, 5);
            btnImport.Name = "btnImport";
            btnImport.Size = new Size(75, 23);
            btnImport.TabIndex = 3;
            btnImport.Text = "Import";
            btnImport.UseVisualStyleBackColor = true;
            // 
            // prbMain
            // 
            prbMain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            prbMain.Location = new Point(15, 34);
            prbMain.Name = "prbMain";
            prbMain.Size = new Size(786, 23);
            prbMain.TabIndex = 4;
            // 
            // txtMessage
            // 
            txtMessage.AcceptsReturn = true;
            txtMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            txtMessage.Location = new Point(15, 63);
            txtMessage.Multiline = true;
            txtMessage.Name = "txtMessage";
            txtMessage.Size = new Size(786, 603);
            txtMessage.TabIndex = 5;
            // 
            // ckbErrorMessage
            // 
            ckbErrorMessage.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            ckbErrorMessage.AutoSize = true;
            ckbErrorMessage.Location = new Point(697, 8);
            ckbErrorMessage.Name = "ckbErrorMessage";
            ckbErrorMessage.Size = new Size(104, 17);
            ckbErrorMessage.TabIndex = 6;
            ckbErrorMessage.Text = "Fehlerausgabe";
            ckbErrorMessage.UseVisualStyleBackColor = true;
            // 
            // FrmContactToCompanyDateRangeImport
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(813, 678);
            Controls.Add(ckbErrorMessage);
            Controls.Add(txtMessage);
            Controls.Add(prbMain);
            Controls.Add(btnImport);
            Controls.Add(btnChooseFile);
            Controls.Add(txtFilename);
            Controls.Add(lblFilename);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "FrmContactToCompanyDateRangeImport";
            Text = "Importmaske für Kontakt-Firmenbeziehungen";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
