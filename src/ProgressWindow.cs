/*
 * Builds the progress window, a task label above a progress bar.
 */
using System.Windows.Forms;

namespace MCModHandler_Installer
{
    public partial class ProgressWindow : Form
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
