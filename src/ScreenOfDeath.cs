using System.Drawing;
using System.Windows.Forms;

namespace MCModHandler_Installer
{
    public partial class ScreenOfDeath : Form
    {
        /// <param name="IsRealScreen">false: a black cover that the caller places on another monitor; true: the screen of death itself, which takes the whole screen by itself</param>
        public ScreenOfDeath(bool IsRealScreen)
        {
            InitializeComponent();

            if (IsRealScreen)
            {
                this.BackColor = Color.FromArgb(0, 120, 215);
                this.DeathMessage.Visible = true;
                this.StartPosition = FormStartPosition.Manual;
                this.Bounds = Screen.FromPoint(Cursor.Position).Bounds;
                this.WindowState = FormWindowState.Maximized;
            }
        }
    }
}
