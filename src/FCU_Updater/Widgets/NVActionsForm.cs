/*
 * Shows a dialog that offers five non-volatile actions as radio buttons and reports which one the
 * user chose. The constructor builds the designer layout first, then fills TLP_NvActions with one
 * NVActionButton per command, each placed in the row given by its TabIndex. OK copies the checked
 * button's command into SelectedCommand and sets DialogResult to OK, while Cancel clears
 * SelectedCommand. When the form is shown with ShowDialog, setting DialogResult closes it, so the
 * caller reads SelectedCommand afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FCU_Updater.Helpers;
using FCU_Updater.Properties;

namespace FCU_Updater.Widgets
{
    public class NVActionsForm : Form
    {
        private IContainer components;
        private TableLayoutPanel TLPMain;
        private TableLayoutPanel TLPButtons;
        private Button BTN_OK;
        private Button BTN_Cancel;
        private TableLayoutPanel TLP_NvActions;

        public NVActionsForm()
        {
            this.InitializeComponent();

            // Must run after InitializeComponent, because TLP_NvActions is only created there and
            // would otherwise be null.
            InitializeNVActionsButtons();
        }

        private void InitializeNVActionsButtons()
        {
            // The last argument is both the tab order and the layout row, so nv1 lands in row 0 at
            // the top and nv5 in row 4.
            var nv1 = new NVActionButton(SpecialCommands.COPY_FROM_NV_TO_DEFAULT, "Copy values from NV to default", 0);
            var nv2 = new NVActionButton(SpecialCommands.COPY_FROM_DEFAULT_TO_NV, "Copy values from default to NV", 1);
            var nv3 = new NVActionButton(SpecialCommands.COPY_FROM_NV_TO_USER, "Copy values from NV to User", 2);
            var nv4 = new NVActionButton(SpecialCommands.COPY_FROM_USER_TO_NV, "Copy values from User to NV", 3);
            var nv5 = new NVActionButton(SpecialCommands.SET_ALL_NV_IN_AUTO, "Set NV in Auto", 4);

            this.TLP_NvActions.RowCount = 5;
            this.TLP_NvActions.ColumnCount = 1;
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            // The row is taken from TabIndex, so the reverse order of these Add calls does not
            // change where each button appears.
            this.TLP_NvActions.Controls.Add(nv5, 0, nv5.TabIndex);
            this.TLP_NvActions.Controls.Add(nv4, 0, nv4.TabIndex);
            this.TLP_NvActions.Controls.Add(nv3, 0, nv3.TabIndex);
            this.TLP_NvActions.Controls.Add(nv2, 0, nv2.TabIndex);
            this.TLP_NvActions.Controls.Add(nv1, 0, nv1.TabIndex);
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
        }


        /// <summary>
        /// Stays null until OK succeeds with a checked button, and Cancel resets it to null.
        /// </summary>
        public SpecialCommands? SelectedCommand { get; private set; }

        private void BTN_OK_Click(object sender, EventArgs e)
        {
            // Radio buttons in one container are mutually exclusive, so at most one matches, and
            // FirstOrDefault yields null when none is checked.
            var selected = TLP_NvActions.Controls.OfType<NVActionButton>().FirstOrDefault(button => button.Checked);
            if (selected == null)
            {
                // DialogResult is left unset here, so the dialog stays open for the user to pick
                // an action.
                MessageBox.Show("Please select an action to perform.");
                return;
            }

            this.SelectedCommand = selected.command;
            this.DialogResult = DialogResult.OK;
        }

        private void BTN_Cancel_Click(object sender, EventArgs e)
        {
            this.SelectedCommand = null;
            this.DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(NVActionsForm));
            this.TLPMain = new TableLayoutPanel();
            this.TLPButtons = new TableLayoutPanel();
            this.BTN_OK = new Button();
            this.BTN_Cancel = new Button();
            this.TLP_NvActions = new TableLayoutPanel();
            this.TLPMain.SuspendLayout();
            this.TLPButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // TLPMain
            // 
            this.TLPMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.TLPMain.ColumnCount = 1;
            this.TLPMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TLPMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TLPMain.Controls.Add(this.TLPButtons, 0, 1);
            this.TLPMain.Controls.Add(this.TLP_NvActions, 0, 0);
            this.TLPMain.Location = new Point(12, 12);
            this.TLPMain.Name = "TLPMain";
            this.TLPMain.RowCount = 2;
            this.TLPMain.RowStyles.Add(new RowStyle(SizeType.Percent, 79.81651F));
            this.TLPMain.RowStyles.Add(new RowStyle(SizeType.Percent, 20.18349F));
            this.TLPMain.Size = new Size(385, 205);
            this.TLPMain.TabIndex = 0;
            // 
            // TLPButtons
            // 
            this.TLPButtons.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.TLPButtons.ColumnCount = 2;
            this.TLPButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TLPButtons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.TLPButtons.Controls.Add(this.BTN_Cancel, 1, 0);
            this.TLPButtons.Controls.Add(this.BTN_OK, 0, 0);
            this.TLPButtons.Location = new Point(3, 166);
            this.TLPButtons.Name = "TLPButtons";
            this.TLPButtons.RowCount = 1;
            this.TLPButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.TLPButtons.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.TLPButtons.Size = new Size(379, 36);
            this.TLPButtons.TabIndex = 1;
            // 
            // BTN_OK
            // 
            this.BTN_OK.Anchor = AnchorStyles.None;
            this.BTN_OK.Location = new Point(42, 4);
            this.BTN_OK.Name = "BTN_OK";
            this.BTN_OK.Size = new Size(105, 28);
            this.BTN_OK.TabIndex = 0;
            this.BTN_OK.Text = "Ok";
            this.BTN_OK.UseVisualStyleBackColor = true;
            this.BTN_OK.Click += new EventHandler(this.BTN_OK_Click);
            // 
            // BTN_Cancel
            // 
            this.BTN_Cancel.Anchor = AnchorStyles.None;
            this.BTN_Cancel.Location = new Point(231, 4);
            this.BTN_Cancel.Name = "BTN_Cancel";
            this.BTN_Cancel.Size = new Size(105, 28);
            this.BTN_Cancel.TabIndex = 1;
            this.BTN_Cancel.Text = "Cancel";
            this.BTN_Cancel.UseVisualStyleBackColor = true;
            this.BTN_Cancel.Click += new EventHandler(this.BTN_Cancel_Click);
            // 
            // TLP_NvActions
            // 
            this.TLP_NvActions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.TLP_NvActions.ColumnCount = 1;
            this.TLP_NvActions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.TLP_NvActions.Location = new Point(3, 3);
            this.TLP_NvActions.Name = "TLP_NvActions";
            this.TLP_NvActions.RowCount = 5;
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.TLP_NvActions.Size = new Size(379, 157);
            this.TLP_NvActions.TabIndex = 2;
            // 
            // NVActionsForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(409, 229);
            this.ControlBox = false;
            this.Controls.Add(this.TLPMain);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "NVActionsForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Non Volatile Action";
            this.TLPMain.ResumeLayout(false);
            this.TLPButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// A radio button that carries the command it stands for. Its Name joins the index and
        /// text, e.g. "NVActionButton_0_Copy values from NV to default".
        /// </summary>
        private class NVActionButton : RadioButton
        {
            public SpecialCommands command { get; private set; }

            public NVActionButton(SpecialCommands assignedCommand, string text, int tabIndex)
            {
                this.command = assignedCommand;
                this.Text = text;
                this.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                this.AutoSize = true;
                this.Name = $"NVActionButton_{tabIndex}_{text}";
                this.TabIndex = tabIndex;
                this.TabStop = true;
                this.UseVisualStyleBackColor = true;
            }
        }
    }
    
    
}
