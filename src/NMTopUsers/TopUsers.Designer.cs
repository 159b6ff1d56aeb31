namespace NMTopUsers
{
    partial class TopUsers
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
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.columnEntry = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnTotalBytes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnPercentTotal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnTotalFrames = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSentBytes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnPercentSent = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSentFrames = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSentThroughput = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnRecvBytes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnPercentRecv = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnRecvFrames = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnRecvThroughput = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnElapsed = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSubEntries = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.progressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.panelOptions = new System.Windows.Forms.FlowLayoutPanel();
            this.radioButtonCumulative = new System.Windows.Forms.RadioButton();
            this.radioButtonBidirectional = new System.Windows.Forms.RadioButton();
            this.checkBoxIPv4 = new System.Windows.Forms.CheckBox();
            this.checkBoxIPv6 = new System.Windows.Forms.CheckBox();
            this.checkBoxEthernet = new System.Windows.Forms.CheckBox();
            this.checkBoxTree = new System.Windows.Forms.CheckBox();
            this.buttonPieChart = new System.Windows.Forms.Button();
            this.buttonDump = new System.Windows.Forms.Button();
            this.labelFrameTimes = new System.Windows.Forms.Label();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.panelOptions.SuspendLayout();
            this.SuspendLayout();
            //
            // dataGridView
            //
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnEntry,
            this.columnAddress,
            this.columnTotalBytes,
            this.columnPercentTotal,
            this.columnTotalFrames,
            this.columnSentBytes,
            this.columnPercentSent,
            this.columnSentFrames,
            this.columnSentThroughput,
            this.columnRecvBytes,
            this.columnPercentRecv,
            this.columnRecvFrames,
            this.columnRecvThroughput,
            this.columnElapsed,
            this.columnSubEntries});
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.ReadOnly = true;
            this.dataGridView.RowHeadersVisible = false;
            this.dataGridView.TabIndex = 1;
            //
            // columnEntry
            //
            this.columnEntry.HeaderText = "Entry";
            this.columnEntry.Name = "columnEntry";
            this.columnEntry.ValueType = typeof(string);
            //
            // columnAddress
            //
            this.columnAddress.HeaderText = "Address";
            this.columnAddress.Name = "columnAddress";
            this.columnAddress.ValueType = typeof(string);
            this.columnAddress.Width = 260;
            //
            // columnTotalBytes
            //
            this.columnTotalBytes.HeaderText = "Total Bytes";
            this.columnTotalBytes.Name = "columnTotalBytes";
            this.columnTotalBytes.ValueType = typeof(uint);
            //
            // columnPercentTotal
            //
            this.columnPercentTotal.HeaderText = "% of Total";
            this.columnPercentTotal.Name = "columnPercentTotal";
            this.columnPercentTotal.ValueType = typeof(double);
            //
            // columnTotalFrames
            //
            this.columnTotalFrames.HeaderText = "Total Frames";
            this.columnTotalFrames.Name = "columnTotalFrames";
            this.columnTotalFrames.ValueType = typeof(uint);
            //
            // columnSentBytes
            //
            this.columnSentBytes.HeaderText = "Bytes Sent";
            this.columnSentBytes.Name = "columnSentBytes";
            this.columnSentBytes.ValueType = typeof(uint);
            //
            // columnPercentSent
            //
            this.columnPercentSent.HeaderText = "% Sent";
            this.columnPercentSent.Name = "columnPercentSent";
            this.columnPercentSent.ValueType = typeof(double);
            //
            // columnSentFrames
            //
            this.columnSentFrames.HeaderText = "Frames Sent";
            this.columnSentFrames.Name = "columnSentFrames";
            this.columnSentFrames.ValueType = typeof(uint);
            //
            // columnSentThroughput
            //
            this.columnSentThroughput.HeaderText = "Sent bits/s";
            this.columnSentThroughput.Name = "columnSentThroughput";
            this.columnSentThroughput.ValueType = typeof(double);
            //
            // columnRecvBytes
            //
            this.columnRecvBytes.HeaderText = "Bytes Received";
            this.columnRecvBytes.Name = "columnRecvBytes";
            this.columnRecvBytes.ValueType = typeof(uint);
            //
            // columnPercentRecv
            //
            this.columnPercentRecv.HeaderText = "% Received";
            this.columnPercentRecv.Name = "columnPercentRecv";
            this.columnPercentRecv.ValueType = typeof(double);
            //
            // columnRecvFrames
            //
            this.columnRecvFrames.HeaderText = "Frames Received";
            this.columnRecvFrames.Name = "columnRecvFrames";
            this.columnRecvFrames.ValueType = typeof(uint);
            //
            // columnRecvThroughput
            //
            this.columnRecvThroughput.HeaderText = "Received bits/s";
            this.columnRecvThroughput.Name = "columnRecvThroughput";
            this.columnRecvThroughput.ValueType = typeof(double);
            //
            // columnElapsed
            //
            this.columnElapsed.HeaderText = "Elapsed (100 ns)";
            this.columnElapsed.Name = "columnElapsed";
            this.columnElapsed.ValueType = typeof(ulong);
            //
            // columnSubEntries
            //
            this.columnSubEntries.HeaderText = "Sub-entries";
            this.columnSubEntries.Name = "columnSubEntries";
            this.columnSubEntries.ValueType = typeof(uint);
            //
            // statusStrip
            //
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel,
            this.progressBar});
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.TabIndex = 3;
            //
            // statusLabel
            //
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Spring = true;
            this.statusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // progressBar
            //
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(200, 16);
            //
            // panelOptions
            //
            this.panelOptions.AutoSize = true;
            this.panelOptions.Controls.Add(this.radioButtonCumulative);
            this.panelOptions.Controls.Add(this.radioButtonBidirectional);
            this.panelOptions.Controls.Add(this.checkBoxIPv4);
            this.panelOptions.Controls.Add(this.checkBoxIPv6);
            this.panelOptions.Controls.Add(this.checkBoxEthernet);
            this.panelOptions.Controls.Add(this.checkBoxTree);
            this.panelOptions.Controls.Add(this.buttonPieChart);
            this.panelOptions.Controls.Add(this.buttonDump);
            this.panelOptions.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.TabIndex = 0;
            //
            // radioButtonCumulative
            //
            this.radioButtonCumulative.AutoSize = true;
            this.radioButtonCumulative.Checked = true;
            this.radioButtonCumulative.Name = "radioButtonCumulative";
            this.radioButtonCumulative.Text = "Cumulative";
            this.radioButtonCumulative.CheckedChanged += new System.EventHandler(this.radioButtonMode_CheckedChanged);
            //
            // radioButtonBidirectional
            //
            this.radioButtonBidirectional.AutoSize = true;
            this.radioButtonBidirectional.Name = "radioButtonBidirectional";
            this.radioButtonBidirectional.Text = "Bidirectional";
            this.radioButtonBidirectional.CheckedChanged += new System.EventHandler(this.radioButtonMode_CheckedChanged);
            //
            // checkBoxIPv4
            //
            this.checkBoxIPv4.AutoSize = true;
            this.checkBoxIPv4.Checked = true;
            this.checkBoxIPv4.Name = "checkBoxIPv4";
            this.checkBoxIPv4.Text = "IPv4";
            this.checkBoxIPv4.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            //
            // checkBoxIPv6
            //
            this.checkBoxIPv6.AutoSize = true;
            this.checkBoxIPv6.Checked = true;
            this.checkBoxIPv6.Name = "checkBoxIPv6";
            this.checkBoxIPv6.Text = "IPv6";
            this.checkBoxIPv6.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            //
            // checkBoxEthernet
            //
            this.checkBoxEthernet.AutoSize = true;
            this.checkBoxEthernet.Checked = true;
            this.checkBoxEthernet.Name = "checkBoxEthernet";
            this.checkBoxEthernet.Text = "Ethernet";
            this.checkBoxEthernet.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            //
            // checkBoxTree
            //
            this.checkBoxTree.AutoSize = true;
            this.checkBoxTree.Checked = true;
            this.checkBoxTree.Name = "checkBoxTree";
            this.checkBoxTree.Text = "Tree";
            this.checkBoxTree.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            //
            // buttonPieChart
            //
            this.buttonPieChart.AutoSize = true;
            this.buttonPieChart.Name = "buttonPieChart";
            this.buttonPieChart.Text = "Pie Chart";
            this.buttonPieChart.Click += new System.EventHandler(this.buttonPieChart_Click);
            //
            // buttonDump
            //
            this.buttonDump.AutoSize = true;
            this.buttonDump.Name = "buttonDump";
            this.buttonDump.Text = "Dump";
            this.buttonDump.Click += new System.EventHandler(this.buttonDump_Click);
            //
            // labelFrameTimes
            //
            this.labelFrameTimes.AutoSize = true;
            this.labelFrameTimes.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelFrameTimes.Name = "labelFrameTimes";
            this.labelFrameTimes.TabIndex = 2;
            //
            // saveFileDialog
            //
            this.saveFileDialog.DefaultExt = "txt";
            this.saveFileDialog.Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*";
            //
            // TopUsers
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 500);
            this.Controls.Add(this.dataGridView);
            this.Controls.Add(this.labelFrameTimes);
            this.Controls.Add(this.panelOptions);
            this.Controls.Add(this.statusStrip);
            this.Name = "TopUsers";
            this.Text = "Network Monitor Top Users";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TopUsers_FormClosed);
            this.Shown += new System.EventHandler(this.TopUsers_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.panelOptions.ResumeLayout(false);
            this.panelOptions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnEntry;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnTotalBytes;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPercentTotal;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnTotalFrames;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSentBytes;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPercentSent;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSentFrames;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSentThroughput;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnRecvBytes;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnPercentRecv;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnRecvFrames;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnRecvThroughput;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnElapsed;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSubEntries;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolStripProgressBar progressBar;
        private System.Windows.Forms.FlowLayoutPanel panelOptions;
        private System.Windows.Forms.RadioButton radioButtonCumulative;
        private System.Windows.Forms.RadioButton radioButtonBidirectional;
        private System.Windows.Forms.CheckBox checkBoxIPv4;
        private System.Windows.Forms.CheckBox checkBoxIPv6;
        private System.Windows.Forms.CheckBox checkBoxEthernet;
        private System.Windows.Forms.CheckBox checkBoxTree;
        private System.Windows.Forms.Button buttonPieChart;
        private System.Windows.Forms.Button buttonDump;
        private System.Windows.Forms.Label labelFrameTimes;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
    }
}
