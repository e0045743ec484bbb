// Stand-in for the client's form library (PELDEBEX.Library.FormLibrary, absent): message box, form
// placement, a progress bar that takes progress reports, and a worker that runs off the UI thread.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Library.FormLibrary
{
    public static class PELDEBEXMessageBox
    {
        // Shows the message; a test may replace it to answer without a dialog.
        public static Func<string, string, MessageBoxButtons, MessageBoxIcon, DialogResult> ShowHandler = MessageBox.Show;

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons)
        {
            return ShowHandler(text, caption, buttons, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return ShowHandler(text, caption, buttons, icon);
        }
    }

    public static class Common
    {
        // Places the form over the middle of the parent, or of the screen without a parent.
        public static void CenterFormStartPosition(Form form, Form parent)
        {
            if (parent == null || !parent.Visible)
            {
                form.StartPosition = FormStartPosition.CenterScreen;
                return;
            }
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(parent.Left + (parent.Width - form.Width) / 2, parent.Top + (parent.Height - form.Height) / 2);
        }
    }

    public class CtrlProgressBar : ProgressBar, IProgress<AsyncRequestProgress>
    {
        public CtrlProgressBar()
        {
            Properties = new ProgressBarProperties(this);
        }

        public ProgressBarProperties Properties { get; }

        public object EditValue
        {
            get => Value;
            set => Value = Math.Max(Minimum, Math.Min(Maximum, Convert.ToInt32(value)));
        }

        public void Report(AsyncRequestProgress progress)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<AsyncRequestProgress>(Report), progress);
                return;
            }
            Minimum = 0;
            Maximum = (int)Math.Max(1, progress.Total);
            EditValue = progress.Current;
        }

        public class ProgressBarProperties : ISupportInitialize
        {
            private readonly ProgressBar m_bar;

            public ProgressBarProperties(ProgressBar bar)
            {
                m_bar = bar;
            }

            public int Step
            {
                get => m_bar.Step;
                set => m_bar.Step = value;
            }

            public void BeginInit()
            {
            }

            public void EndInit()
            {
            }
        }
    }

    // Runs _Run(input) on a pool thread; progress and completion are raised on the thread that called Run.
    public abstract class AsyncWorker<TInput, TResult>
    {
        public delegate void WorkerCompletedDelegate(object sender, bool success, TResult result);

        public delegate void WorkerProgressDelegate(object sender, long current, long total, string message);

        protected readonly ILogger m_logger;
        private SynchronizationContext m_context;

        protected AsyncWorker()
        {
            m_logger = AppLogger.CreateLogger(GetType());
        }

        public event WorkerCompletedDelegate WorkerCompleted;

        public event WorkerProgressDelegate WorkerProgress;

        // wait: block until the work is done; useWaitCursor: show the wait cursor on the parent meanwhile.
        public void Run(TInput input, bool wait, bool useWaitCursor, Form parent)
        {
            m_context = SynchronizationContext.Current;
            if (useWaitCursor && parent != null)
            {
                parent.UseWaitCursor = true;
            }
            Task task = Task.Run(() =>
            {
                bool success = false;
                TResult result = default;
                try
                {
                    result = _Run(input);
                    success = true;
                }
                catch (Exception ex)
                {
                    m_logger.LogError(ex, "Worker failed");
                }
                Post(() =>
                {
                    if (useWaitCursor && parent != null)
                    {
                        parent.UseWaitCursor = false;
                    }
                    WorkerCompleted?.Invoke(this, success, result);
                });
            });
            if (wait)
            {
                task.Wait();
            }
        }

        protected abstract TResult _Run(TInput input);

        protected void OnWorkerProgress(long current, long total, string message)
        {
            Post(() => WorkerProgress?.Invoke(this, current, total, message));
        }

        private void Post(Action action)
        {
            if (m_context == null)
            {
                action();
            }
            else
            {
                m_context.Post(_ => action(), null);
            }
        }
    }
}
