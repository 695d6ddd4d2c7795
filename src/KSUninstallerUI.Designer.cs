namespace KillerDCHUUninstaller
{
    partial class KSUninstallerUI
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(KSUninstallerUI));
            this.Scan = new System.Windows.Forms.Button();
            this.Remove = new System.Windows.Forms.Button();
            this.outputBox = new System.Windows.Forms.TextBox();
            this.exitButton = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.Disable = new System.Windows.Forms.Button();
            this.ControlToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.Enable = new System.Windows.Forms.Button();
            this.resetSettingsButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Scan
            // 
            this.Scan.Location = new System.Drawing.Point(11, 10);
            this.Scan.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Scan.Name = "Scan";
            this.Scan.Size = new System.Drawing.Size(167, 48);
            this.Scan.TabIndex = 0;
            this.Scan.Text = "Scan for installed Killer Software";
            this.Scan.UseVisualStyleBackColor = true;
            this.Scan.Click += new System.EventHandler(this.Scan_Click);
            // 
            // Remove
            // 
            this.Remove.Location = new System.Drawing.Point(11, 62);
            this.Remove.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Remove.Name = "Remove";
            this.Remove.Size = new System.Drawing.Size(167, 48);
            this.Remove.TabIndex = 1;
            this.Remove.Text = "Remove Killer Software";
            this.Remove.UseVisualStyleBackColor = true;
            this.Remove.Click += new System.EventHandler(this.Remove_Click);
            // 
            // outputBox
            // 
            this.outputBox.Location = new System.Drawing.Point(183, 0);
            this.outputBox.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.outputBox.Multiline = true;
            this.outputBox.Name = "outputBox";
            this.outputBox.ReadOnly = true;
            this.outputBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.outputBox.Size = new System.Drawing.Size(496, 294);
            this.outputBox.TabIndex = 2;
            // 
            // exitButton
            // 
            this.exitButton.Location = new System.Drawing.Point(11, 293);
            this.exitButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.exitButton.Name = "exitButton";
            this.exitButton.Size = new System.Drawing.Size(167, 32);
            this.exitButton.TabIndex = 3;
            this.exitButton.Text = "Exit";
            this.exitButton.UseVisualStyleBackColor = true;
            this.exitButton.Click += new System.EventHandler(this.exitButton_Click);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(183, 305);
            this.progressBar.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(496, 18);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 4;
            // 
            // Disable
            // 
            this.Disable.Location = new System.Drawing.Point(11, 114);
            this.Disable.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Disable.Name = "Disable";
            this.Disable.Size = new System.Drawing.Size(167, 48);
            this.Disable.TabIndex = 5;
            this.Disable.Text = "Disable Killer Software";
            this.ControlToolTip.SetToolTip(this.Disable, "Disable Killer Software (Killer Service)");
            this.Disable.UseVisualStyleBackColor = true;
            this.Disable.Click += new System.EventHandler(this.Disable_Click);
            // 
            // ControlToolTip
            // 
            this.ControlToolTip.Popup += new System.Windows.Forms.PopupEventHandler(this.BlockingToolTip_Popup);
            // 
            // Enable
            // 
            this.Enable.Location = new System.Drawing.Point(11, 167);
            this.Enable.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Enable.Name = "Enable";
            this.Enable.Size = new System.Drawing.Size(167, 48);
            this.Enable.TabIndex = 6;
            this.Enable.Text = "Enable Killer Software";
            this.ControlToolTip.SetToolTip(this.Enable, "Enable Killer Software (Killer Service)");
            this.Enable.UseVisualStyleBackColor = true;
            this.Enable.Click += new System.EventHandler(this.Enable_Click);
            // 
            // resetSettingsButton
            // 
            this.resetSettingsButton.Location = new System.Drawing.Point(11, 238);
            this.resetSettingsButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.resetSettingsButton.Name = "resetSettingsButton";
            this.resetSettingsButton.Size = new System.Drawing.Size(167, 48);
            this.resetSettingsButton.TabIndex = 7;
            this.resetSettingsButton.Text = "Reset All Killer Settings";
            this.resetSettingsButton.UseVisualStyleBackColor = true;
            this.resetSettingsButton.Click += new System.EventHandler(this.resetSettingsButton_Click);
            // 
            // KSUninstallerUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(681, 331);
            this.Controls.Add(this.resetSettingsButton);
            this.Controls.Add(this.Enable);
            this.Controls.Add(this.Disable);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.exitButton);
            this.Controls.Add(this.outputBox);
            this.Controls.Add(this.Remove);
            this.Controls.Add(this.Scan);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximumSize = new System.Drawing.Size(699, 378);
            this.MinimumSize = new System.Drawing.Size(699, 378);
            this.Name = "KSUninstallerUI";
            this.Text = "Killer Software Uninstaller";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button Scan;
        private System.Windows.Forms.Button Remove;
        private System.Windows.Forms.TextBox outputBox;
        private System.Windows.Forms.Button exitButton;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button Disable;
        private System.Windows.Forms.ToolTip ControlToolTip;
        private System.Windows.Forms.Button resetSettingsButton;
        private System.Windows.Forms.Button Enable;
    }
}
