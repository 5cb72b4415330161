using System.Windows.Forms;

namespace FCU_Updater
{
    public partial class MainForm : Form
    {
        public enum DevType { FCU, FCU18, LP, CP, TP }

        public MainForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Name = "MainForm";
            this.Text = "FCU Updater";
        }
    }
}
