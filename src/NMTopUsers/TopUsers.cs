using System;
using System.Windows.Forms;

using TopUserExceptions;

namespace NMTopUsers
{
    /// <summary>
    /// The main window: loads the capture named on the command line and shows its top users.
    /// </summary>
    public partial class TopUsers : Form
    {
        public enum OperationMode
        {
            Cumulative,
            Bidirectional
        }

        private readonly string captureFile;
        private readonly string filter;
        private OperationMode mode = OperationMode.Cumulative;
        private NetworkMonitorData data;

        public TopUsers(string[] args)
        {
            InitializeComponent();
            if (args.Length > 0)
            {
                captureFile = args[0];
            }
            if (args.Length > 1)
            {
                filter = args[1];
            }
        }

        private void TopUsers_Shown(object sender, EventArgs e)
        {
            LoadData();
        }

        /// <summary>
        /// Disposes the old data and loads the capture again in the current mode.
        /// </summary>
        private void LoadData()
        {
            if (data != null)
            {
                data.Dispose();
                data = null;
            }
            dataGridView.Rows.Clear();
            labelFrameTimes.Text = "";
            if (captureFile == null)
            {
                statusLabel.Text = "Usage: NMTopUsers.exe <capture file> [filter]";
                return;
            }

            try
            {
                data = new NetworkMonitorData(filter, mode);
                bool loaded = data.LoadCapture(captureFile, statusLabel, progressBar, this);
                if (!loaded || NetworkMonitorData.ErrorsExist)
                {
                    ShowError(NetworkMonitorData.GetErrors);
                }
                if (loaded)
                {
                    FillGrid();
                    statusLabel.Text = "Loaded " + captureFile;
                }
            }
            catch (ParsingException ex)
            {
                ShowError(NetworkMonitorData.ErrorsExist ? ex.Message + "\n" + NetworkMonitorData.GetErrors : ex.Message);
            }
        }

        private void FillGrid()
        {
            if (data == null)
            {
                return;
            }
            data.FillGrid(dataGridView, checkBoxIPv4.Checked, checkBoxIPv6.Checked, checkBoxEthernet.Checked, checkBoxTree.Checked);
            labelFrameTimes.Text = data.DisplayedFramesStartEndTimes;
        }

        private void ShowError(string message)
        {
            statusLabel.Text = "Error: " + message;
            MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void radioButtonMode_CheckedChanged(object sender, EventArgs e)
        {
            OperationMode chosen = radioButtonBidirectional.Checked ? OperationMode.Bidirectional : OperationMode.Cumulative;
            if (chosen != mode)
            {
                mode = chosen;
                LoadData();
            }
        }

        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            FillGrid();
        }

        private void buttonPieChart_Click(object sender, EventArgs e)
        {
            if (data == null)
            {
                return;
            }
            if (checkBoxEthernet.Checked && (checkBoxIPv4.Checked || checkBoxIPv6.Checked) &&
                !data.CheckAddressMapping(checkBoxIPv4.Checked, checkBoxIPv6.Checked))
            {
                MessageBox.Show(this, "The IP addresses don't map one to one onto hardware addresses, so they can't be charted inside them.",
                    Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            data.CreatePieChart(checkBoxEthernet.Checked, checkBoxIPv4.Checked, checkBoxIPv6.Checked).Show();
        }

        private void buttonDump_Click(object sender, EventArgs e)
        {
            if (data != null && saveFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                data.DumpData(saveFileDialog.FileName);
            }
        }

        private void TopUsers_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (data != null)
            {
                data.Dispose();
            }
        }
    }
}
