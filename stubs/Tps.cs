// Stand-in for the teach pendant's framework (not here): the view's base control, the progress
// window and the resource manager, which reads the strings file embedded in TpsViewIO.dll.
namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
    public class TpsControl : System.Windows.Forms.UserControl
    {
    }
}

namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    public class TpsCtrlProgressWnd : Control
    {
        public TpsCtrlProgressWnd()
        {
            this.Size = new Size(300, 100);
            this.BackColor = Color.White;
        }

        public string ActionText
        {
            get { return this._actionText; }
            set { this._actionText = value; this.Invalidate(); }
        }

        public string WaitText { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawString(this.Text + "\n\n" + this.ActionText + "\n" + this.WaitText, this.Font, Brushes.Black, 10, 10);
            base.OnPaint(e);
        }

        private string _actionText;
    }
}

namespace DRAVEVIO.Robotics.Tps.Resources
{
    using System.Resources;

    public class TpsResourceManager
    {
        public string GetString(string key)
        {
            return _strings.GetString(key);
        }

        private static readonly ResourceManager _strings = new ResourceManager("TpsViewIO", typeof(TpsResourceManager).Assembly);
    }
}
