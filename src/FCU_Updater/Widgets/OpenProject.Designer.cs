namespace FCU_Updater.Widgets
{
	partial class OpenProject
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OpenProject));
			this.TLPMain = new System.Windows.Forms.TableLayoutPanel();
			this.TLPMiddle = new System.Windows.Forms.TableLayoutPanel();
			this.rb_Open = new System.Windows.Forms.RadioButton();
			this.tb_ProjectName = new System.Windows.Forms.TextBox();
			this.btn_Browse = new System.Windows.Forms.Button();
			this.TLPOKCancelButtons = new System.Windows.Forms.TableLayoutPanel();
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.TLPUp = new System.Windows.Forms.TableLayoutPanel();
			this.rb_Recent = new System.Windows.Forms.RadioButton();
			this.cb_RecentProjects = new System.Windows.Forms.ComboBox();
			this.lbl_RecentProjectName = new System.Windows.Forms.Label();
			this.TLPMain.SuspendLayout();
			this.TLPMiddle.SuspendLayout();
			this.TLPOKCancelButtons.SuspendLayout();
			this.TLPUp.SuspendLayout();
			this.SuspendLayout();
			// 
			// TLPMain
			// 
			this.TLPMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.TLPMain.ColumnCount = 1;
			this.TLPMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TLPMain.Controls.Add(this.TLPMiddle, 0, 1);
			this.TLPMain.Controls.Add(this.TLPOKCancelButtons, 0, 2);
			this.TLPMain.Controls.Add(this.TLPUp, 0, 0);
			this.TLPMain.Location = new System.Drawing.Point(13, 13);
			this.TLPMain.Name = "TLPMain";
			this.TLPMain.RowCount = 3;
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
			this.TLPMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
			this.TLPMain.Size = new System.Drawing.Size(756, 201);
			this.TLPMain.TabIndex = 0;
			// 
			// TLPMiddle
			// 
			this.TLPMiddle.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.TLPMiddle.ColumnCount = 3;
			this.TLPMiddle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 17.75701F));
			this.TLPMiddle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 68.49132F));
			this.TLPMiddle.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 13.75167F));
			this.TLPMiddle.Controls.Add(this.rb_Open, 0, 0);
			this.TLPMiddle.Controls.Add(this.tb_ProjectName, 1, 0);
			this.TLPMiddle.Controls.Add(this.btn_Browse, 2, 0);
			this.TLPMiddle.Location = new System.Drawing.Point(3, 103);
			this.TLPMiddle.Name = "TLPMiddle";
			this.TLPMiddle.RowCount = 1;
			this.TLPMiddle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TLPMiddle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 54F));
			this.TLPMiddle.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 54F));
			this.TLPMiddle.Size = new System.Drawing.Size(750, 54);
			this.TLPMiddle.TabIndex = 2;
			// 
			// rb_Open
			// 
			this.rb_Open.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.rb_Open.AutoSize = true;
			this.rb_Open.Location = new System.Drawing.Point(3, 18);
			this.rb_Open.Name = "rb_Open";
			this.rb_Open.Size = new System.Drawing.Size(87, 17);
			this.rb_Open.TabIndex = 7;
			this.rb_Open.Text = "Open Project";
			this.rb_Open.UseVisualStyleBackColor = true;
			this.rb_Open.CheckedChanged += new System.EventHandler(this.rb_Open_CheckedChanged);
			// 
			// tb_ProjectName
			// 
			this.tb_ProjectName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.tb_ProjectName.Enabled = false;
			this.tb_ProjectName.Location = new System.Drawing.Point(136, 17);
			this.tb_ProjectName.Name = "tb_ProjectName";
			this.tb_ProjectName.Size = new System.Drawing.Size(507, 20);
			this.tb_ProjectName.TabIndex = 2;
			// 
			// btn_Browse
			// 
			this.btn_Browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.btn_Browse.Enabled = false;
			this.btn_Browse.Location = new System.Drawing.Point(649, 15);
			this.btn_Browse.Name = "btn_Browse";
			this.btn_Browse.Size = new System.Drawing.Size(98, 23);
			this.btn_Browse.TabIndex = 4;
			this.btn_Browse.Text = "Browse";
			this.btn_Browse.UseVisualStyleBackColor = true;
			this.btn_Browse.Click += new System.EventHandler(this.btn_Browse_Click);
			// 
			// TLPOKCancelButtons
			// 
			this.TLPOKCancelButtons.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.TLPOKCancelButtons.ColumnCount = 2;
			this.TLPOKCancelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.TLPOKCancelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.TLPOKCancelButtons.Controls.Add(this.OK, 0, 0);
			this.TLPOKCancelButtons.Controls.Add(this.Cancel, 1, 0);
			this.TLPOKCancelButtons.Location = new System.Drawing.Point(246, 163);
			this.TLPOKCancelButtons.Name = "TLPOKCancelButtons";
			this.TLPOKCancelButtons.RowCount = 1;
			this.TLPOKCancelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.TLPOKCancelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
			this.TLPOKCancelButtons.Size = new System.Drawing.Size(264, 35);
			this.TLPOKCancelButtons.TabIndex = 3;
			// 
			// OK
			// 
			this.OK.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.OK.Location = new System.Drawing.Point(8, 6);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(115, 23);
			this.OK.TabIndex = 0;
			this.OK.Text = "OK";
			this.OK.UseVisualStyleBackColor = true;
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.Cancel.Location = new System.Drawing.Point(140, 6);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(115, 23);
			this.Cancel.TabIndex = 1;
			this.Cancel.Text = "Cancel";
			this.Cancel.UseVisualStyleBackColor = true;
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// TLPUp
			// 
			this.TLPUp.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.TLPUp.ColumnCount = 2;
			this.TLPUp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 17.7F));
			this.TLPUp.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 82.3F));
			this.TLPUp.Controls.Add(this.rb_Recent, 0, 0);
			this.TLPUp.Controls.Add(this.cb_RecentProjects, 1, 0);
			this.TLPUp.Controls.Add(this.lbl_RecentProjectName, 1, 1);
			this.TLPUp.Location = new System.Drawing.Point(3, 3);
			this.TLPUp.Name = "TLPUp";
			this.TLPUp.RowCount = 2;
			this.TLPUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 70F));
			this.TLPUp.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 30F));
			this.TLPUp.Size = new System.Drawing.Size(750, 94);
			this.TLPUp.TabIndex = 4;
			// 
			// rb_Recent
			// 
			this.rb_Recent.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.rb_Recent.AutoSize = true;
			this.rb_Recent.Checked = true;
			this.rb_Recent.Location = new System.Drawing.Point(3, 24);
			this.rb_Recent.Name = "rb_Recent";
			this.rb_Recent.Size = new System.Drawing.Size(96, 17);
			this.rb_Recent.TabIndex = 0;
			this.rb_Recent.TabStop = true;
			this.rb_Recent.Text = "Recent Project";
			this.rb_Recent.UseVisualStyleBackColor = true;
			this.rb_Recent.CheckedChanged += new System.EventHandler(this.rb_Recent_CheckedChanged);
			// 
			// cb_RecentProjects
			// 
			this.cb_RecentProjects.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.cb_RecentProjects.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cb_RecentProjects.FormattingEnabled = true;
			this.cb_RecentProjects.Location = new System.Drawing.Point(135, 22);
			this.cb_RecentProjects.Name = "cb_RecentProjects";
			this.cb_RecentProjects.Size = new System.Drawing.Size(612, 21);
			this.cb_RecentProjects.TabIndex = 1;
			this.cb_RecentProjects.SelectedIndexChanged += new System.EventHandler(this.cb_RecentProjects_SelectedIndexChanged);
			// 
			// lbl_RecentProjectName
			// 
			this.lbl_RecentProjectName.AutoSize = true;
			this.lbl_RecentProjectName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lbl_RecentProjectName.Location = new System.Drawing.Point(135, 65);
			this.lbl_RecentProjectName.Name = "lbl_RecentProjectName";
			this.lbl_RecentProjectName.Size = new System.Drawing.Size(0, 13);
			this.lbl_RecentProjectName.TabIndex = 2;
			// 
			// OpenProject
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(781, 226);
			this.Controls.Add(this.TLPMain);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.Name = "OpenProject";
			this.Text = "Open Project";
			this.TLPMain.ResumeLayout(false);
			this.TLPMiddle.ResumeLayout(false);
			this.TLPMiddle.PerformLayout();
			this.TLPOKCancelButtons.ResumeLayout(false);
			this.TLPUp.ResumeLayout(false);
			this.TLPUp.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel TLPMain;
		private System.Windows.Forms.TableLayoutPanel TLPMiddle;
		private System.Windows.Forms.TextBox tb_ProjectName;
		private System.Windows.Forms.Button btn_Browse;
		private System.Windows.Forms.TableLayoutPanel TLPOKCancelButtons;
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.RadioButton rb_Open;
		private System.Windows.Forms.TableLayoutPanel TLPUp;
		private System.Windows.Forms.RadioButton rb_Recent;
		private System.Windows.Forms.ComboBox cb_RecentProjects;
		private System.Windows.Forms.Label lbl_RecentProjectName;
	}
}
