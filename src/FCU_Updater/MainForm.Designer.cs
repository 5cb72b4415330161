namespace FCU_Updater
{
	partial class MainForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.TLPMain = new System.Windows.Forms.TableLayoutPanel();
			this.FLPProject = new System.Windows.Forms.FlowLayoutPanel();
			this.btn_OpenProject = new System.Windows.Forms.Button();
			this.btn_NVActions = new System.Windows.Forms.Button();
			this.btn_SetDefault = new System.Windows.Forms.Button();
			this.btn_Reset = new System.Windows.Forms.Button();
			this.btn_Bootloader = new System.Windows.Forms.Button();
			this.FLPDiscover = new System.Windows.Forms.FlowLayoutPanel();
			this.lbl_StartAddress = new System.Windows.Forms.Label();
			this.nud_StartAddress = new System.Windows.Forms.NumericUpDown();
			this.lbl_StopAddress = new System.Windows.Forms.Label();
			this.nud_StopAddress = new System.Windows.Forms.NumericUpDown();
			this.btn_Discover = new System.Windows.Forms.Button();
			this.lv_Devices = new System.Windows.Forms.ListView();
			this.FLPUpload = new System.Windows.Forms.FlowLayoutPanel();
			this.cb_UploadOptions = new System.Windows.Forms.ComboBox();
			this.chb_WithFirmware = new System.Windows.Forms.CheckBox();
			this.lbl_Backup = new System.Windows.Forms.Label();
			this.cb_Backups = new System.Windows.Forms.ComboBox();
			this.btn_Start = new System.Windows.Forms.Button();
			this.FLPStatus = new System.Windows.Forms.FlowLayoutPanel();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.lbl_Status = new System.Windows.Forms.Label();
			this.bw_Discover = new System.ComponentModel.BackgroundWorker();
			this.bw_Upload = new System.ComponentModel.BackgroundWorker();
			this.ch_Name = new System.Windows.Forms.ColumnHeader();
			this.ch_Address = new System.Windows.Forms.ColumnHeader();
			this.ch_Type = new System.Windows.Forms.ColumnHeader();
			this.ch_Firmware = new System.Windows.Forms.ColumnHeader();
			this.ch_FirmwareStatus = new System.Windows.Forms.ColumnHeader();
			this.ch_ApplicationStatus = new System.Windows.Forms.ColumnHeader();
			this.ch_BacnetId = new System.Windows.Forms.ColumnHeader();
			this.TLPMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// TLPMain
			// 
			this.TLPMain.ColumnCount = 1;
			this.TLPMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TLPMain.Controls.Add(this.FLPProject, 0, 0);
			this.TLPMain.Controls.Add(this.FLPDiscover, 0, 1);
			this.TLPMain.Controls.Add(this.lv_Devices, 0, 2);
			this.TLPMain.Controls.Add(this.FLPUpload, 0, 3);
			this.TLPMain.Controls.Add(this.FLPStatus, 0, 4);
			this.TLPMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.TLPMain.Name = "TLPMain";
			this.TLPMain.RowCount = 5;
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
			this.TLPMain.TabIndex = 0;
			// 
			// FLPProject
			// 
			this.FLPProject.AutoSize = true;
			this.FLPProject.Controls.Add(this.btn_OpenProject);
			this.FLPProject.Controls.Add(this.btn_NVActions);
			this.FLPProject.Controls.Add(this.btn_SetDefault);
			this.FLPProject.Controls.Add(this.btn_Reset);
			this.FLPProject.Controls.Add(this.btn_Bootloader);
			this.FLPProject.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FLPProject.Name = "FLPProject";
			// 
			// btn_OpenProject
			// 
			this.btn_OpenProject.Name = "btn_OpenProject";
			this.btn_OpenProject.Size = new System.Drawing.Size(110, 28);
			this.btn_OpenProject.Text = "Open project";
			this.btn_OpenProject.UseVisualStyleBackColor = true;
			this.btn_OpenProject.Click += new System.EventHandler(this.btn_OpenProject_Click);
			// 
			// btn_NVActions
			// 
			this.btn_NVActions.Name = "btn_NVActions";
			this.btn_NVActions.Size = new System.Drawing.Size(110, 28);
			this.btn_NVActions.Text = "NV actions";
			this.btn_NVActions.UseVisualStyleBackColor = true;
			this.btn_NVActions.Click += new System.EventHandler(this.btn_NVActions_Click);
			// 
			// btn_SetDefault
			// 
			this.btn_SetDefault.Name = "btn_SetDefault";
			this.btn_SetDefault.Size = new System.Drawing.Size(110, 28);
			this.btn_SetDefault.Text = "Set default";
			this.btn_SetDefault.UseVisualStyleBackColor = true;
			this.btn_SetDefault.Click += new System.EventHandler(this.btn_SetDefault_Click);
			// 
			// btn_Reset
			// 
			this.btn_Reset.Name = "btn_Reset";
			this.btn_Reset.Size = new System.Drawing.Size(110, 28);
			this.btn_Reset.Text = "Reset";
			this.btn_Reset.UseVisualStyleBackColor = true;
			this.btn_Reset.Click += new System.EventHandler(this.btn_Reset_Click);
			// 
			// btn_Bootloader
			// 
			this.btn_Bootloader.Name = "btn_Bootloader";
			this.btn_Bootloader.Size = new System.Drawing.Size(110, 28);
			this.btn_Bootloader.Text = "Bootloader";
			this.btn_Bootloader.UseVisualStyleBackColor = true;
			this.btn_Bootloader.Click += new System.EventHandler(this.btn_Bootloader_Click);
			// 
			// FLPDiscover
			// 
			this.FLPDiscover.AutoSize = true;
			this.FLPDiscover.Controls.Add(this.lbl_StartAddress);
			this.FLPDiscover.Controls.Add(this.nud_StartAddress);
			this.FLPDiscover.Controls.Add(this.lbl_StopAddress);
			this.FLPDiscover.Controls.Add(this.nud_StopAddress);
			this.FLPDiscover.Controls.Add(this.btn_Discover);
			this.FLPDiscover.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FLPDiscover.Name = "FLPDiscover";
			// 
			// lbl_StartAddress
			// 
			this.lbl_StartAddress.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lbl_StartAddress.AutoSize = true;
			this.lbl_StartAddress.Name = "lbl_StartAddress";
			this.lbl_StartAddress.Text = "Start address";
			// 
			// nud_StartAddress
			// 
			this.nud_StartAddress.Maximum = new decimal(new int[] { 247, 0, 0, 0 });
			this.nud_StartAddress.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_StartAddress.Name = "nud_StartAddress";
			this.nud_StartAddress.Size = new System.Drawing.Size(60, 20);
			this.nud_StartAddress.Value = new decimal(new int[] { 1, 0, 0, 0 });
			// 
			// lbl_StopAddress
			// 
			this.lbl_StopAddress.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lbl_StopAddress.AutoSize = true;
			this.lbl_StopAddress.Name = "lbl_StopAddress";
			this.lbl_StopAddress.Text = "Stop address";
			// 
			// nud_StopAddress
			// 
			this.nud_StopAddress.Maximum = new decimal(new int[] { 247, 0, 0, 0 });
			this.nud_StopAddress.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
			this.nud_StopAddress.Name = "nud_StopAddress";
			this.nud_StopAddress.Size = new System.Drawing.Size(60, 20);
			this.nud_StopAddress.Value = new decimal(new int[] { 32, 0, 0, 0 });
			// 
			// btn_Discover
			// 
			this.btn_Discover.Name = "btn_Discover";
			this.btn_Discover.Size = new System.Drawing.Size(110, 28);
			this.btn_Discover.Text = "Discover";
			this.btn_Discover.UseVisualStyleBackColor = true;
			this.btn_Discover.Click += new System.EventHandler(this.btn_Discover_Click);
			// 
			// lv_Devices
			// 
			this.lv_Devices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.ch_Name, this.ch_Address, this.ch_Type, this.ch_Firmware, this.ch_FirmwareStatus, this.ch_ApplicationStatus, this.ch_BacnetId });
			this.lv_Devices.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lv_Devices.FullRowSelect = true;
			this.lv_Devices.HideSelection = false;
			this.lv_Devices.MultiSelect = true;
			this.lv_Devices.Name = "lv_Devices";
			this.lv_Devices.View = System.Windows.Forms.View.Details;
			this.ch_Name.Text = "Name";
			this.ch_Name.Width = 120;
			this.ch_Address.Text = "Address";
			this.ch_Address.Width = 60;
			this.ch_Type.Text = "Type";
			this.ch_Type.Width = 70;
			this.ch_Firmware.Text = "Firmware";
			this.ch_Firmware.Width = 70;
			this.ch_FirmwareStatus.Text = "Firmware status";
			this.ch_FirmwareStatus.Width = 150;
			this.ch_ApplicationStatus.Text = "Application status";
			this.ch_ApplicationStatus.Width = 110;
			this.ch_BacnetId.Text = "BACnet id";
			this.ch_BacnetId.Width = 90;
			// 
			// FLPUpload
			// 
			this.FLPUpload.AutoSize = true;
			this.FLPUpload.Controls.Add(this.cb_UploadOptions);
			this.FLPUpload.Controls.Add(this.chb_WithFirmware);
			this.FLPUpload.Controls.Add(this.lbl_Backup);
			this.FLPUpload.Controls.Add(this.cb_Backups);
			this.FLPUpload.Controls.Add(this.btn_Start);
			this.FLPUpload.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FLPUpload.Name = "FLPUpload";
			// 
			// cb_UploadOptions
			// 
			this.cb_UploadOptions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_UploadOptions.Name = "cb_UploadOptions";
			this.cb_UploadOptions.Size = new System.Drawing.Size(330, 21);
			// 
			// chb_WithFirmware
			// 
			this.chb_WithFirmware.AutoSize = true;
			this.chb_WithFirmware.Name = "chb_WithFirmware";
			this.chb_WithFirmware.Text = "Latest firmware first";
			this.chb_WithFirmware.UseVisualStyleBackColor = true;
			// 
			// lbl_Backup
			// 
			this.lbl_Backup.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lbl_Backup.AutoSize = true;
			this.lbl_Backup.Name = "lbl_Backup";
			this.lbl_Backup.Text = "Backup";
			// 
			// cb_Backups
			// 
			this.cb_Backups.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_Backups.Name = "cb_Backups";
			this.cb_Backups.Size = new System.Drawing.Size(240, 21);
			// 
			// btn_Start
			// 
			this.btn_Start.Name = "btn_Start";
			this.btn_Start.Size = new System.Drawing.Size(90, 28);
			this.btn_Start.Text = "Start";
			this.btn_Start.UseVisualStyleBackColor = true;
			this.btn_Start.Click += new System.EventHandler(this.btn_Start_Click);
			// 
			// FLPStatus
			// 
			this.FLPStatus.AutoSize = true;
			this.FLPStatus.Controls.Add(this.progressBar);
			this.FLPStatus.Controls.Add(this.lbl_Status);
			this.FLPStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.FLPStatus.Name = "FLPStatus";
			// 
			// progressBar
			// 
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(200, 20);
			// 
			// lbl_Status
			// 
			this.lbl_Status.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.lbl_Status.AutoSize = true;
			this.lbl_Status.Name = "lbl_Status";
			this.lbl_Status.Text = "Checking firmware...";
			this.lbl_Status.UseMnemonic = false;
			// 
			// bw_Discover
			// 
			this.bw_Discover.WorkerReportsProgress = true;
			this.bw_Discover.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bw_Discover_DoWork);
			this.bw_Discover.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bw_Discover_ProgressChanged);
			this.bw_Discover.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bw_Discover_RunWorkerCompleted);
			// 
			// bw_Upload
			// 
			this.bw_Upload.WorkerReportsProgress = true;
			this.bw_Upload.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bw_Upload_DoWork);
			this.bw_Upload.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bw_Upload_ProgressChanged);
			this.bw_Upload.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bw_Upload_RunWorkerCompleted);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(900, 560);
			this.Controls.Add(this.TLPMain);
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FCU Updater";
			this.TLPMain.ResumeLayout(false);
			this.TLPMain.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel TLPMain;
		private System.Windows.Forms.FlowLayoutPanel FLPProject;
		private System.Windows.Forms.Button btn_OpenProject;
		private System.Windows.Forms.Button btn_NVActions;
		private System.Windows.Forms.Button btn_SetDefault;
		private System.Windows.Forms.Button btn_Reset;
		private System.Windows.Forms.Button btn_Bootloader;
		private System.Windows.Forms.FlowLayoutPanel FLPDiscover;
		private System.Windows.Forms.Label lbl_StartAddress;
		private System.Windows.Forms.NumericUpDown nud_StartAddress;
		private System.Windows.Forms.Label lbl_StopAddress;
		private System.Windows.Forms.NumericUpDown nud_StopAddress;
		private System.Windows.Forms.Button btn_Discover;
		private System.Windows.Forms.ListView lv_Devices;
		private System.Windows.Forms.FlowLayoutPanel FLPUpload;
		private System.Windows.Forms.ComboBox cb_UploadOptions;
		private System.Windows.Forms.CheckBox chb_WithFirmware;
		private System.Windows.Forms.Label lbl_Backup;
		private System.Windows.Forms.ComboBox cb_Backups;
		private System.Windows.Forms.Button btn_Start;
		private System.Windows.Forms.FlowLayoutPanel FLPStatus;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.Label lbl_Status;
		private System.ComponentModel.BackgroundWorker bw_Discover;
		private System.ComponentModel.BackgroundWorker bw_Upload;
		private System.Windows.Forms.ColumnHeader ch_Name;
		private System.Windows.Forms.ColumnHeader ch_Address;
		private System.Windows.Forms.ColumnHeader ch_Type;
		private System.Windows.Forms.ColumnHeader ch_Firmware;
		private System.Windows.Forms.ColumnHeader ch_FirmwareStatus;
		private System.Windows.Forms.ColumnHeader ch_ApplicationStatus;
		private System.Windows.Forms.ColumnHeader ch_BacnetId;
	}
}
