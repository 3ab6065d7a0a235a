/*
 * Presents a fixed-size prompt whose three buttons decide the run: install closes the form with a
 * Yes result, cancel ends the process, and the third starts a scripted, timed sequence. That
 * sequence sets EvilWizardMode, which the closing handler reads to refuse every close request
 * until the process exits itself. Its steps run as awaited delays on the UI thread, so the form
 * stays responsive between them.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MCModHandler_Installer
{
    public partial class InstallWizard : Form
    {
        /// <summary>
        /// Set only by the third button and never cleared, so once true the form cannot be closed
        /// normally.
        /// </summary>
        private bool EvilWizardMode = false;

        public InstallWizard()
        {
            InitializeComponent();
        }

        private void InstallWizard_Load(object sender, EventArgs e)
        {
            this.Icon = Properties.Resources.InstallWizardIcon;
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            // Ends the whole process with code 0 at once, rather than closing just this form.
            Environment.Exit(0);
        }

        private async void ShutUpLoserButton_Click(object sender, EventArgs e)
        {
            EvilWizardMode = true;
            // All three buttons are hidden first so none can be clicked again while the sequence
            // is running.
            this.ShutUpLoserButton.Visible = false;
            this.InstallButton.Visible = false;
            this.CancelButton.Visible = false;

            this.InstallWizardMessage.Text = ".";
            await Task.Delay(1000);
            this.InstallWizardMessage.Text = "..";
            await Task.Delay(1000);
            this.InstallWizardMessage.Text = "...";
            await Task.Delay(2500);

            this.WizardImage.Image = Properties.Resources.WizardGuyMad;
            await Task.Delay(400);



            // Uses the bounds of the monitor showing this form, so the first cast aims at that
            // monitor's centre.
            var ScreenBounds = Screen.FromControl(this).Bounds;
            WizardMagic.CastMagic(this.Location, ScreenBounds.Width / 2, ScreenBounds.Height / 2);
            await Task.Delay(500);

            int MillisecondsSpawnDelay = 400;
            for (int i = 1; ; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    await Task.Delay(MillisecondsSpawnDelay);
                    WizardMagic.CastMagic(this.Location, -1, -1);
                }
                MillisecondsSpawnDelay = (int)WizardMagic.Lerp(MillisecondsSpawnDelay, 1.0f, 0.1f);

                // Breaks after pass 39 (i + 1 reaches 40), so the inner loop casts 39 × 3 = 117
                // times in all.
                if (i + 1 >= 40)
                {
                    break;
                }
            }
            await Task.Delay(800);


            var blackScreens = new List<ScreenOfDeath>();

            foreach (var screen in Screen.AllScreens)
            {
                // Every monitor except the one showing this form gets a ScreenOfDeath built with
                // false; that monitor gets the single one built with true below.
                if (!screen.Equals(Screen.FromControl(this)))
                {
                    var blackScreen = new ScreenOfDeath(false);

                    blackScreen.StartPosition = FormStartPosition.Manual;
                    blackScreen.Location = screen.Bounds.Location;
                    blackScreen.Size = screen.Bounds.Size;
                    blackScreen.WindowState = FormWindowState.Normal;

                    //dumb so this works better
                    blackScreen.WindowState = FormWindowState.Maximized;

                    blackScreen.Show();
                    blackScreens.Add(blackScreen);
                }
            }

            var realScreen = new ScreenOfDeath(true);
            realScreen.Show();

            // Runs for i = 1 to 19, so the sound plays 19 times, half a second apart.
            for (int i = 1; i < 20; i++)
            {
                SystemSounds.Hand.Play();
                await Task.Delay(500);
            }

            // TopMost is cleared on every window so the message box can appear above them.
            foreach (var blackScreen in blackScreens)
            {
                blackScreen.TopMost = false;
            }
            realScreen.TopMost = false;

            MessageBox.Show("haha just kidding", "LOL", MessageBoxButtons.OK, MessageBoxIcon.None);

            Environment.Exit(0);
        }

        private void InstallButton_Click(object sender, EventArgs e)
        {
            // Setting the result before closing lets the code that opened the form tell an install
            // choice from other ways it closed.
            this.DialogResult = DialogResult.Yes;
            Close();
        }

        private void InstallWizard_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Mirrors the flag, so closing is only allowed before the third button has been
            // clicked.
            e.Cancel = this.EvilWizardMode;
        }
    }
}
