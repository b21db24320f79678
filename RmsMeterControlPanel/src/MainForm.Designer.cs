namespace RmsMeterControlPanel
{
    partial class MainForm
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
        System.Windows.Forms.ToolStripMenuItem сервисToolStripMenuItem;
        System.Windows.Forms.ToolStripMenuItem параметрыToolStripMenuItem;
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.modeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.устройствоToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.адресToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.адресУстройства1ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.адресУстройства2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.адресУстройстваЗадатьToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainStatus = new System.Windows.Forms.StatusStrip();
            this.mainActionStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.mainStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.mainProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.actionPanel = new System.Windows.Forms.Panel();
            сервисToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            параметрыToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenu.SuspendLayout();
            this.mainStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // сервисToolStripMenuItem
            // 
            сервисToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            параметрыToolStripMenuItem});
            сервисToolStripMenuItem.Name = "сервисToolStripMenuItem";
            сервисToolStripMenuItem.Size = new System.Drawing.Size(55, 20);
            сервисToolStripMenuItem.Text = "Сервис";
            // 
            // параметрыToolStripMenuItem
            // 
            параметрыToolStripMenuItem.Name = "параметрыToolStripMenuItem";
            параметрыToolStripMenuItem.Size = new System.Drawing.Size(154, 22);
            параметрыToolStripMenuItem.Text = "Параметры...";
            параметрыToolStripMenuItem.Click += new System.EventHandler(this.параметрыToolStripMenuItem_Click);
            // 
            // mainMenu
            // 
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.modeToolStripMenuItem,
            сервисToolStripMenuItem,
            this.устройствоToolStripMenuItem1});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(344, 24);
            this.mainMenu.TabIndex = 0;
            // 
            // modeToolStripMenuItem
            // 
            this.modeToolStripMenuItem.Name = "modeToolStripMenuItem";
            this.modeToolStripMenuItem.Size = new System.Drawing.Size(51, 20);
            this.modeToolStripMenuItem.Text = "Режим";
            // 
            // устройствоToolStripMenuItem1
            // 
            this.устройствоToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.адресToolStripMenuItem});
            this.устройствоToolStripMenuItem1.Name = "устройствоToolStripMenuItem1";
            this.устройствоToolStripMenuItem1.Size = new System.Drawing.Size(78, 20);
            this.устройствоToolStripMenuItem1.Text = "Устройство";
            // 
            // адресToolStripMenuItem
            // 
            this.адресToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.адресУстройства1ToolStripMenuItem,
            this.адресУстройства2ToolStripMenuItem,
            this.toolStripMenuItem3,
            this.адресУстройстваЗадатьToolStripMenuItem});
            this.адресToolStripMenuItem.Name = "адресToolStripMenuItem";
            this.адресToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            this.адресToolStripMenuItem.Text = "Адрес";
            // 
            // адресУстройства1ToolStripMenuItem
            // 
            this.адресУстройства1ToolStripMenuItem.Name = "адресУстройства1ToolStripMenuItem";
            this.адресУстройства1ToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.адресУстройства1ToolStripMenuItem.Text = "1";
            this.адресУстройства1ToolStripMenuItem.Click += new System.EventHandler(this.адресУстройства1ToolStripMenuItem_Click);
            // 
            // адресУстройства2ToolStripMenuItem
            // 
            this.адресУстройства2ToolStripMenuItem.Name = "адресУстройства2ToolStripMenuItem";
            this.адресУстройства2ToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.адресУстройства2ToolStripMenuItem.Text = "2";
            this.адресУстройства2ToolStripMenuItem.Click += new System.EventHandler(this.адресУстройства2ToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(131, 6);
            // 
            // адресУстройстваЗадатьToolStripMenuItem
            // 
            this.адресУстройстваЗадатьToolStripMenuItem.Name = "адресУстройстваЗадатьToolStripMenuItem";
            this.адресУстройстваЗадатьToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.адресУстройстваЗадатьToolStripMenuItem.Text = "Задать...";
            this.адресУстройстваЗадатьToolStripMenuItem.Click += new System.EventHandler(this.адресУстройстваЗадатьToolStripMenuItem_Click);
            // 
            // mainStatus
            // 
            this.mainStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mainActionStatusLabel,
            this.mainStatusLabel,
            this.mainProgressBar});
            this.mainStatus.Location = new System.Drawing.Point(0, 226);
            this.mainStatus.Name = "mainStatus";
            this.mainStatus.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.mainStatus.Size = new System.Drawing.Size(344, 22);
            this.mainStatus.TabIndex = 1;
            // 
            // mainActionStatusLabel
            // 
            this.mainActionStatusLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.mainActionStatusLabel.Name = "mainActionStatusLabel";
            this.mainActionStatusLabel.Size = new System.Drawing.Size(196, 17);
            this.mainActionStatusLabel.Spring = true;
            this.mainActionStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mainStatusLabel
            // 
            this.mainStatusLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.mainStatusLabel.Name = "mainStatusLabel";
            this.mainStatusLabel.Size = new System.Drawing.Size(0, 17);
            this.mainStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mainProgressBar
            // 
            this.mainProgressBar.Maximum = 1000;
            this.mainProgressBar.Name = "mainProgressBar";
            this.mainProgressBar.Size = new System.Drawing.Size(100, 16);
            this.mainProgressBar.Visible = false;
            // 
            // actionPanel
            // 
            this.actionPanel.CausesValidation = false;
            this.actionPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.actionPanel.Location = new System.Drawing.Point(0, 24);
            this.actionPanel.Name = "actionPanel";
            this.actionPanel.Size = new System.Drawing.Size(344, 202);
            this.actionPanel.TabIndex = 2;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(344, 248);
            this.Controls.Add(this.actionPanel);
            this.Controls.Add(this.mainStatus);
            this.Controls.Add(this.mainMenu);
            this.MainMenuStrip = this.mainMenu;
            this.Name = "MainForm";
            this.Text = "RMS meter - Панель управления";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.mainStatus.ResumeLayout(false);
            this.mainStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem modeToolStripMenuItem;
        private System.Windows.Forms.StatusStrip mainStatus;
        private System.Windows.Forms.ToolStripStatusLabel mainActionStatusLabel;
        private System.Windows.Forms.ToolStripStatusLabel mainStatusLabel;
        private System.Windows.Forms.Panel actionPanel;
        private System.Windows.Forms.ToolStripProgressBar mainProgressBar;
        private System.Windows.Forms.ToolStripMenuItem устройствоToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem адресУстройства1ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem адресУстройства2ToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem адресУстройстваЗадатьToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem адресToolStripMenuItem;
    }
}
