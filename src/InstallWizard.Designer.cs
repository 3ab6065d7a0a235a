using System.Drawing;
using System.Windows.Forms;

namespace MCModHandler_Installer
{
    partial class InstallWizard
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
            WizardImage = new PictureBox();
            InstallWizardMessage = new Label();
            InstallButton = new Button();
            CancelButton = new Button();
            ShutUpLoserButton = new Button();
            ((System.ComponentModel.ISupportInitialize)WizardImage).BeginInit();
            SuspendLayout();
            // 
            // WizardImage
            // 
            WizardImage.Image = Properties.Resources.WizardGuy;
            WizardImage.InitialImage = Properties.Resources.WizardGuy;
            WizardImage.Location = new Point(12, 12);
            WizardImage.Name = "WizardImage";
            WizardImage.Size = new Size(109, 107);
            WizardImage.SizeMode = PictureBoxSizeMode.StretchImage;
            WizardImage.TabIndex = 0;
            WizardImage.TabStop = false;
            // 
            // InstallWizardMessage
            // 
            InstallWizardMessage.Font = new Font("Segoe UI Historic", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            InstallWizardMessage.Location = new Point(127, 9);
            InstallWizardMessage.Name = "InstallWizardMessage";
            InstallWizardMessage.Size = new Size(328, 158);
            InstallWizardMessage.TabIndex = 1;
            InstallWizardMessage.Text = "Welcome to the install wizard! There currently aren't any configuration settings for this program. That being said: Would you like the install MCModHandler?";
            // 
            // InstallButton
            // 
            InstallButton.Font = new Font("Segoe UI Historic", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            InstallButton.Location = new Point(12, 166);
            InstallButton.Name = "InstallButton";
            InstallButton.Size = new Size(126, 30);
            InstallButton.TabIndex = 2;
            InstallButton.Text = "Yes (Install)";
            InstallButton.UseVisualStyleBackColor = true;
            InstallButton.Click += InstallButton_Click;
            // 
            // CancelButton
            // 
            CancelButton.Font = new Font("Segoe UI Historic", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            CancelButton.Location = new Point(161, 166);
            CancelButton.Name = "CancelButton";
            CancelButton.Size = new Size(126, 30);
            CancelButton.TabIndex = 3;
            CancelButton.Text = "No (Cancel)";
            CancelButton.UseVisualStyleBackColor = true;
            CancelButton.Click += CancelButton_Click;
            // 
            // ShutUpLoserButton
            // 
            ShutUpLoserButton.Font = new Font("Segoe UI Historic", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ShutUpLoserButton.Location = new Point(311, 166);
            ShutUpLoserButton.Name = "ShutUpLoserButton";
            ShutUpLoserButton.Size = new Size(126, 30);
            ShutUpLoserButton.TabIndex = 4;
            ShutUpLoserButton.Text = "Shut Up Loser";
            ShutUpLoserButton.UseVisualStyleBackColor = true;
            ShutUpLoserButton.Click += ShutUpLoserButton_Click;
            // 
            // InstallWizard
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(224, 224, 224);
            ClientSize = new Size(449, 204);
            Controls.Add(ShutUpLoserButton);
            Controls.Add(CancelButton);
            Controls.Add(InstallButton);
            Controls.Add(InstallWizardMessage);
            Controls.Add(WizardImage);
            MaximizeBox = false;
            MaximumSize = new Size(465, 243);
            MinimizeBox = false;
            MinimumSize = new Size(465, 243);
            Name = "InstallWizard";
            Text = "Install Wizard";
            FormClosing += InstallWizard_FormClosing;
            Load += InstallWizard_Load;
            ((System.ComponentModel.ISupportInitialize)WizardImage).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private PictureBox WizardImage;
        private Label InstallWizardMessage;
        private Button InstallButton;
        private Button CancelButton;
        private Button ShutUpLoserButton;
    }
}
