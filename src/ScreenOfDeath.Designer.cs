using System.Drawing;
using System.Windows.Forms;

namespace MCModHandler_Installer
{
    partial class ScreenOfDeath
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
            DeathMessage = new Label();
            SuspendLayout();
            // 
            // DeathMessage
            // 
            DeathMessage.Dock = DockStyle.Fill;
            DeathMessage.Font = new Font("Segoe UI Historic", 24F, FontStyle.Regular, GraphicsUnit.Point, 0);
            DeathMessage.Name = "DeathMessage";
            DeathMessage.TabIndex = 0;
            DeathMessage.Text = ":(\n\nYour PC ran into a problem and needs to restart.\nThe install wizard was insulted.";
            DeathMessage.TextAlign = ContentAlignment.MiddleCenter;
            DeathMessage.Visible = false;
            // 
            // ScreenOfDeath
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            ClientSize = new Size(800, 600);
            Controls.Add(DeathMessage);
            FormBorderStyle = FormBorderStyle.None;
            ForeColor = Color.White;
            Name = "ScreenOfDeath";
            ShowInTaskbar = false;
            Text = "Screen Of Death";
            TopMost = true;
            ResumeLayout(false);
        }

        #endregion

        private Label DeathMessage;
    }
}
