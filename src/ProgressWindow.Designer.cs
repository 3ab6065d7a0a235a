using System.Drawing;
using System.Windows.Forms;

namespace MCModHandler_Installer
{
    partial class ProgressWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ProgressBar = new ProgressBar();
            ProgressTask = new Label();
            SuspendLayout();
            // 
            // ProgressBar
            // 
            ProgressBar.Location = new Point(12, 62);
            ProgressBar.Name = "ProgressBar";
            ProgressBar.Size = new Size(410, 23);
            ProgressBar.TabIndex = 0;
            // 
            // ProgressTask
            // 
            ProgressTask.Font = new Font("Segoe UI Historic", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ProgressTask.Location = new Point(12, 9);
            ProgressTask.Name = "ProgressTask";
            ProgressTask.Size = new Size(410, 50);
            ProgressTask.TabIndex = 1;
            ProgressTask.Text = "Starting";
            // 
            // ProgressWindow
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(224, 224, 224);
            ClientSize = new Size(434, 97);
            ControlBox = false;
            Controls.Add(ProgressTask);
            Controls.Add(ProgressBar);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MaximumSize = new Size(450, 136);
            MinimizeBox = false;
            MinimumSize = new Size(450, 136);
            Name = "ProgressWindow";
            Text = "Installer";
            ResumeLayout(false);
        }

        #endregion

        public ProgressBar ProgressBar;
        public Label ProgressTask;
    }
}
