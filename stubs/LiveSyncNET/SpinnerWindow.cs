// Stands in for the SDK's native spinner window: a small Windows Forms window with a moving bar and
// a message, owned by the given window when that is a Windows Forms window of this process.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LiveSyncNET
{
    public sealed class SpinnerWindow : IDisposable
    {
        private readonly Form form;
        private readonly Label label;
        private readonly IWin32Window? owner;

        public SpinnerWindow(ulong owner)
        {
            this.owner = owner == 0 ? null : Control.FromHandle((IntPtr)(long)owner);
            label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            var bar = new ProgressBar { Dock = DockStyle.Bottom, Style = ProgressBarStyle.Marquee, Height = 12 };
            form = new Form
            {
                FormBorderStyle = FormBorderStyle.FixedDialog, ControlBox = false, ShowInTaskbar = false, TopMost = true,
                StartPosition = this.owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent,
                ClientSize = new Size(320, 80), Text = "LiveSync",
            };
            form.Controls.Add(label);
            form.Controls.Add(bar);
        }

        public string Message
        {
            get => label.Text;
            set { label.Text = value; form.Refresh(); Application.DoEvents(); }
        }

        public void Show()
        {
            if (owner != null) form.Show(owner); else form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            if (!form.IsDisposed) { form.Close(); form.Dispose(); }
        }
    }
}
