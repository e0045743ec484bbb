/*
 * Lets the user pick a file and run a portfolio import in the background, then shows the outcome
 * on the form. Browsing fills the path box. The import click checks that the path is not blank and
 * that the file exists. It then disables the button, creates a fresh service, subscribes
 * DoneHandler to its OnDone event and runs ImportData on a worker task with the progress bar
 * control. The completion callback is moved onto the UI thread, where ShowResult unsubscribes and
 * shows either an error box or the result lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Attributes;
using PELDEBEX.Client.Icon;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main;

[Module("Import.FrmImportPortfolio", AllowMultipleInstances = false)]
public class FrmImportPortfolio : BaseForm
{
    /// <summary>
    /// Static, so every instance of the form shares one logger, named after the declaring type
    /// found through reflection.
    /// </summary>
    private static readonly Microsoft.Extensions.Logging.ILogger s_logger = AppLogger.CreateLogger(
        System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

    private ImportPortfolioService _Service;

    /// <summary>
    /// Created lazily on the first cross-thread completion and reused for later ones.
    /// </summary>
    private DoneDlg _DoneDelegate;

    private IContainer components;

    private SimpleButton btnOpenFile;

    private LabelControl lblFile;

    private CtrlProgressBar ctrlProBar;

    private SimpleButton btnImpt;

    private TextEdit txtFile;

    private OpenFileDialog OpenFileDlg;

    private MemoEdit memoMsg;

    public FrmImportPortfolio()
	{
		InitializeComponent();
		InitializeResources();
		RegisterEvents();
	}

	private void RegisterEvents()
	{
		// LanguageChanged is a static event, so it keeps a reference to this form until Dispose
		// removes the handler.
		LanguageService.LanguageChanged += LanguageChangedHandler;
		btnImpt.Click += btnImport_Click;
		btnOpenFile.Click += OnBrowseFile;
	}

	private void InitializeResources()
	{
		Icon = System.Drawing.Icon.FromHandle(new Bitmap(ControlIconList.ImageList.Images[ControlIconList.Project]).GetHicon());
		SetResource();
	}

	private void LanguageChangedHandler(object sender, string language)
	{
		// The event may be raised on a non-UI thread; BeginInvoke queues SetResource on the UI
		// thread without waiting for it.
		if (InvokeRequired)
		{
			BeginInvoke(new Action(SetResource));
			return;
		}
		SetResource();
	}

	private void SetResource()
	{
	}

	private void OnBrowseFile(object sender, EventArgs e)
	{
		OpenFileDlg.Title = LanguageService.GetString(StringTable.Get(4164));
		if (OpenFileDlg.ShowDialog(this) == DialogResult.OK)
		{
			txtFile.Text = OpenFileDlg.FileName;
		}
	}

	private void DoneHandler(object sender, bool success, List<string> results)
	{
		// OnDone can fire on the worker thread that runs ImportData, and ShowResult touches
		// memoMsg, so the call is posted to the UI thread.
		if (InvokeRequired)
		{
			if (_DoneDelegate == null)
			{
				_DoneDelegate = ShowResult;
			}
			BeginInvoke(_DoneDelegate, sender, success, results);
			return;
		}
		ShowResult(sender, success, results);
	}

	private void ShowResult(object sender, bool success, List<string> results)
	{
		// Detaches from this service instance; each import click creates a new service and
		// subscribes to that one instead.
		_Service.OnDone -= DoneHandler;
		// On failure every entry in results is shown in one message box, one per line, and the
		// memo is left empty.
		if (!success)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string result in results)
			{
				stringBuilder.AppendLine(result);
			}
			PELDEBEXMessageBox.Show(stringBuilder.ToString(), LanguageService.GetString(StringTable.Get(2356)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return;
		}
		// On success with entries, the memo gets a header line followed by each entry, e.g.
		// ["a","b"] gives three lines; with no entries it gets a single message.
		if (results.Count > 0)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(LanguageService.GetString(StringTable.Get(12426)));
			foreach (string result in results)
			{
				stringBuilder.AppendLine(result);
			}
			memoMsg.Text = stringBuilder.ToString();
		}
		else
		{
			memoMsg.Text = LanguageService.GetString(StringTable.Get(4606));
		}
	}

	/// <summary>
	/// An async void handler, so any exception from the awaited task must be caught here or it
	/// would escape to the message loop.
	/// </summary>
	private async void btnImport_Click(object sender, EventArgs e)
	{
		if (string.IsNullOrWhiteSpace(txtFile.Text))
		{
			PELDEBEXMessageBox.Show(LanguageService.GetString(StringTable.Get(21744)), LanguageService.GetString(StringTable.Get(2356)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		if (!File.Exists(txtFile.Text))
		{
			PELDEBEXMessageBox.Show(LanguageService.GetString(StringTable.Get(21838)), LanguageService.GetString(StringTable.Get(2356)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			return;
		}
		btnImpt.Enabled = false;
		_Service = new ImportPortfolioService();
		_Service.OnDone += DoneHandler;
		memoMsg.Text = "";
		// The path is copied on the UI thread so the worker never reads txtFile itself.
		string filePath = txtFile.Text;
		try
		{
			// Runs the import off the UI thread; the await resumes on the UI thread through the
			// WinForms synchronization context, so the catch and finally blocks can touch
			// controls.
			await Task.Factory.StartNew(delegate
			{
				_Service.ImportData(filePath, ctrlProBar);
			});
		}
		catch (Exception exception)
		{
			s_logger.LogError(exception, StringTable.Get(21932));
			PELDEBEXMessageBox.Show(LanguageService.GetString(StringTable.Get(2264)), LanguageService.GetString(StringTable.Get(2356)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}
		finally
		{
			// Re-enables the button after success and after failure alike.
			btnImpt.Enabled = true;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Unhooks the static event so it no longer calls into a disposed form.
			LanguageService.LanguageChanged -= LanguageChangedHandler;
			if (components != null)
			{
				components.Dispose();
			}
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		btnOpenFile = new SimpleButton();
		lblFile = new LabelControl();
		ctrlProBar = new CtrlProgressBar();
		btnImpt = new SimpleButton();
		txtFile = new TextEdit();
		OpenFileDlg = new OpenFileDialog();
		memoMsg = new MemoEdit();
		((ISupportInitialize)ctrlProBar.Properties).BeginInit();
		((ISupportInitialize)txtFile.Properties).BeginInit();
		((ISupportInitialize)memoMsg.Properties).BeginInit();
		SuspendLayout();
		btnOpenFile.Location = new Point(304, 12);
		btnOpenFile.Name = StringTable.Get(6728);
		btnOpenFile.Size = new Size(75, 23);
		btnOpenFile.TabIndex = 6;
		btnOpenFile.Text = StringTable.Get(6754);
		lblFile.Location = new Point(12, 19);
		lblFile.Name = StringTable.Get(6496);
		lblFile.Size = new Size(72, 13);
		lblFile.TabIndex = 5;
		lblFile.Text = StringTable.Get(12718);
		ctrlProBar.EditValue = StringTable.Get(7964);
		ctrlProBar.Location = new Point(45, 53);
		ctrlProBar.Name = StringTable.Get(8498);
		ctrlProBar.Properties.Step = 1;
		ctrlProBar.Size = new Size(305, 18);
		ctrlProBar.TabIndex = 10;
		btnImpt.Location = new Point(136, 80);
		btnImpt.Name = StringTable.Get(8528);
		btnImpt.Size = new Size(126, 23);
		btnImpt.TabIndex = 9;
		btnImpt.Text = StringTable.Get(98);
		txtFile.Location = new Point(90, 16);
		txtFile.Name = StringTable.Get(852);
		txtFile.Size = new Size(208, 20);
		txtFile.TabIndex = 11;
		OpenFileDlg.FileName = StringTable.Get(12754);
		OpenFileDlg.Filter = StringTable.Get(12788);
		memoMsg.Location = new Point(12, 121);
		memoMsg.Name = StringTable.Get(998);
		memoMsg.Size = new Size(371, 140);
		memoMsg.TabIndex = 12;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(393, 271);
		Controls.Add(memoMsg);
		Controls.Add(txtFile);
		Controls.Add(ctrlProBar);
		Controls.Add(btnImpt);
		Controls.Add(btnOpenFile);
		Controls.Add(lblFile);
		FormBorderStyle = FormBorderStyle.FixedSingle;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = StringTable.Get(13048);
		StartPosition = FormStartPosition.CenterScreen;
		Text = StringTable.Get(13012);
		((ISupportInitialize)ctrlProBar.Properties).EndInit();
		((ISupportInitialize)txtFile.Properties).EndInit();
		((ISupportInitialize)memoMsg.Properties).EndInit();
		ResumeLayout(false);
		PerformLayout();
	}
}
