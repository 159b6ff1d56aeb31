/*
 * Exercises the TopUsers form and NetworkMonitorData against pcap files kept in a captures folder
 * beside the test assembly. Form tests build the form from command-line style arguments (a capture
 * path, then an optional filter) and show it. They then flip its named check boxes, radio buttons
 * and buttons and read the grid back as raw cell values, where column 1 holds the address text,
 * indented four spaces for an IP address listed under its hardware address. Data tests call
 * NetworkMonitorData directly to check address mapping, the dump file and load errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

using NMTopUsers;
using TopUserCharts;
using TopUserExceptions;
using Xunit;

namespace NMTopUsers.Tests
{
    // NetworkMonitorData keeps its store in a static list, so these tests stay in one class and run one at a time.
    public class TopUsersTests
    {
        private const UInt64 TicksPerSecond = 10000000;

        private static string Capture(string name)
        {
            // Captures are found relative to the test binaries' base directory, not the working
            // directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "captures", name);
        }

        private static TopUsers Open(params string[] args)
        {
            TopUsers form = new TopUsers(args);
            form.Show();
            // Processes the window messages queued so far, so the shown form has settled before a
            // test reads its controls.
            Application.DoEvents();
            return form;
        }

        private static T Find<T>(Form form, string name) where T : Control
        {
            // Searches all nested controls by name and takes the first match; a name that is not
            // found throws on the index rather than returning null.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static List<object[]> Rows(TopUsers form)
        {
            // Cell values stay as objects, so assertions compare typed values such as uint byte
            // counts and UInt64 tick spans, not display text.
            return Find<DataGridView>(form, "dataGridView").Rows.Cast<DataGridViewRow>()
                .Select(row => row.Cells.Cast<DataGridViewCell>().Select(cell => cell.Value).ToArray()).ToList();
        }

        private static string[] Addresses(TopUsers form)
        {
            return Rows(form).Select(row => (string)row[1]).ToArray();
        }

        private static NetworkMonitorData Load(string capture, string filter = null)
        {
            // Cumulative mode with an optional filter; every caller passes the same three nulls to
            // LoadCapture, and the load must return true.
            NetworkMonitorData data = new NetworkMonitorData(filter, TopUsers.OperationMode.Cumulative);
            Assert.True(data.LoadCapture(Capture(capture), null, null, null));
            return data;
        }

        [Fact]
        public void LoadShowsEachHardwareAddressWithItsIPAddressesUnderIt()
        {
            using (TopUsers form = Open(Capture("ethernet.pcap")))
            {
                Assert.Equal(new[]
                {
                    "00-11-22-33-44-01", "    192.168.1.10", "    2001:db8::10",
                    "00-11-22-33-44-02", "    192.168.1.20", "    2001:db8::20",
                    "00-11-22-33-44-03", "    192.168.1.30", "FF-FF-FF-FF-FF-FF", "Summary"
                }, Addresses(form));

                object[] first = Rows(form)[0];
                // The first row is 00-11-22-33-44-01. Column 2 holds 710 bytes over 6 frames in
                // column 4, columns 5 and 7 hold 430 bytes in 4 frames sent, and columns 9 and 11
                // hold 280 bytes in 2 frames received. Column 13 holds a 3 s span in FILETIME
                // ticks. These match the figures in the dump test.
                Assert.Equal(new object[] { "1", 710u, 6u, 430u, 4u, 280u, 2u, 3 * TicksPerSecond, 2u },
                    new[] { first[0], first[2], first[4], first[5], first[7], first[9], first[11], first[13], first[14] });
                // Column 8 is the sent rate in bits per second: 430 bytes times 8, over the 3 s
                // span, gives about 1146.67.
                Assert.Equal(430 * 8 / 3.0, (double)first[8], 6);
                // The Summary row's span covers the whole capture, here the same 3 s.
                Assert.Equal(3 * TicksPerSecond, Rows(form).Last()[13]);
                // The label prints the first and last frame times in the current culture's general
                // format, so the expected text is built the same way.
                Assert.Equal(String.Format("Frame times: {0} to {1}", new DateTime(2026, 1, 1, 0, 0, 0).ToString("G"),
                    new DateTime(2026, 1, 1, 0, 0, 3).ToString("G")), Find<Label>(form, "labelFrameTimes").Text);
            }
        }

        [Fact]
        public void WiFiFramesCountAsSentByTheirSourceInBothDirections()
        {
            using (TopUsers form = Open(Capture("wifi.pcap")))
            {
                List<object[]> rows = Rows(form);
                Assert.Equal(new[] { "02-00-00-00-00-01", "    192.0.2.5", "02-00-00-00-00-FE",
                    "    198.51.100.1", "    198.51.100.2", "    198.51.100.3", "Summary" }, Addresses(form));
                // The client sent three frames to the AP (300 bytes) and got one from it (200 bytes).
                Assert.Equal(new object[] { 300u, 3u, 200u, 1u }, new[] { rows[0][5], rows[0][7], rows[0][9], rows[0][11] });
                // Row 1 is the client's IP address and carries the client's own totals. Row 2, the
                // AP's hardware address, mirrors them: it sent the 200 bytes and received the 300.
                Assert.Equal(new object[] { 300u, 200u }, new[] { rows[1][5], rows[1][9] });
                Assert.Equal(new object[] { 200u, 300u }, new[] { rows[2][5], rows[2][9] });
            }
        }

        [Fact]
        public void CumulativeModeComputesThePercentagesOfTheShownRows()
        {
            using (TopUsers form = Open(Capture("ethernet.pcap")))
            {
                Find<CheckBox>(form, "checkBoxIPv4").Checked = false;
                Find<CheckBox>(form, "checkBoxIPv6").Checked = false;

                object[] first = Rows(form)[0];
                // With the IP rows hidden, only the four hardware rows remain. Their totals are
                // 710 + 420 + 230 + 60 = 1420, so column 3 for 00-11-22-33-44-01 is 50%.
                Assert.Equal(100.0 * 710 / 1420, (double)first[3], 6);
                // Columns 6 and 10 are shares of the row's own total: 430 sent and 280 received of
                // 710, about 60.6% and 39.4%.
                Assert.Equal(100.0 * 430 / 710, (double)first[6], 6);
                Assert.Equal(100.0 * 280 / 710, (double)first[10], 6);
            }
        }

        [Fact]
        public void CheckBoxesChooseWhatTheGridShows()
        {
            using (TopUsers form = Open(Capture("ethernet.pcap")))
            {
                Find<CheckBox>(form, "checkBoxEthernet").Checked = false;
                Find<CheckBox>(form, "checkBoxIPv6").Checked = false;
                Find<CheckBox>(form, "checkBoxTree").Checked = false;

                // With Ethernet and the tree off, the IPv4 rows stand alone without their
                // four-space indent, and unchecking IPv6 drops the 2001:db8:: rows.
                Assert.Equal(new[] { "192.168.1.10", "192.168.1.20", "192.168.1.30", "Summary" }, Addresses(form));
            }
        }

        [Fact]
        public void BidirectionalModeShowsConversations()
        {
            using (TopUsers form = Open(Capture("ethernet.pcap")))
            {
                Find<RadioButton>(form, "radioButtonBidirectional").Checked = true;

                // Each conversation is listed once under its pair of hardware addresses, with the
                // IP pairs carried in those frames indented beneath it.
                Assert.Equal(new[]
                {
                    "00-11-22-33-44-01 <-> 00-11-22-33-44-02", "    192.168.1.10 <-> 192.168.1.20", "    2001:db8::10 <-> 2001:db8::20",
                    "00-11-22-33-44-01 <-> 00-11-22-33-44-03", "    192.168.1.10 <-> 192.168.1.30",
                    "00-11-22-33-44-01 <-> FF-FF-FF-FF-FF-FF", "Summary"
                }, Addresses(form));
                object[] first = Rows(form)[0];
                // For 00-11-22-33-44-01 <-> 00-11-22-33-44-02, column 5 holds the 220 bytes going
                // left to right, which is all that 02 received. Column 9 holds the 200 bytes 02
                // sent back, and 420 is their sum.
                Assert.Equal(new object[] { 420u, 220u, 200u }, new[] { first[2], first[5], first[9] });
            }

            // Conversations that go one way only still give the summary the first to last frame's time.
            using (TopUsers form = Open(Capture("ethernet.pcap"), "ipv6 || arp"))
            {
                Find<RadioButton>(form, "radioButtonBidirectional").Checked = true;

                // By the dump figures, this filter keeps just two frames: the single IPv6 frame
                // and the ARP broadcast to FF-FF-FF-FF-FF-FF. The expected span between them is
                // half a second.
                Assert.Equal(TicksPerSecond / 2, Rows(form).Last()[13]);
            }
        }

        [Fact]
        public void PieChartNestsIPAddressesInsideHardwareAddressesWhenTheyMap()
        {
            using (TopUsers form = Open(Capture("ethernet.pcap")))
            {
                Find<Button>(form, "buttonPieChart").PerformClick();
                using (PieChart pie = Application.OpenForms.OfType<PieChart>().Last())
                {
                    SeriesCollection series = ((Chart)pie.Controls[0]).Series;
                    // Series2 carries the hardware addresses and Series1 the IP addresses nested
                    // within them, in the same order.
                    Assert.Equal(new[] { "00-11-22-33-44-01", "00-11-22-33-44-02", "00-11-22-33-44-03", "FF-FF-FF-FF-FF-FF" },
                        series["Series2"].Points.Select(p => p.AxisLabel));
                    Assert.Equal(new[] { "192.168.1.10", "2001:db8::10", "None", "192.168.1.20", "2001:db8::20", "192.168.1.30", "None" },
                        series["Series1"].Points.Take(7).Select(p => p.AxisLabel));
                    // None points fill the bytes that an address's IPs leave over:
                    // 00-11-22-33-44-01 has 710 - 530 - 120 = 60. The addresses 02 and 03 are
                    // fully covered and get no None point. The later None takes
                    // FF-FF-FF-FF-FF-FF's 60 bytes, which carry no IP address.
                    Assert.Equal(60.0, series["Series1"].Points[2].YValue);
                }

                Find<CheckBox>(form, "checkBoxEthernet").Checked = false;
                Find<Button>(form, "buttonPieChart").PerformClick();
                using (PieChart pie = Application.OpenForms.OfType<PieChart>().Last())
                {
                    // Without the hardware series there is nothing left to fill, so only the five
                    // IP addresses appear and no None points.
                    Assert.Equal(new[] { "192.168.1.10", "2001:db8::10", "192.168.1.20", "2001:db8::20", "192.168.1.30" },
                        ((Chart)pie.Controls[0]).Series["Series1"].Points.Select(p => p.AxisLabel));
                }
            }

            // Behind the Wi-Fi router stand three IP addresses: four IPv4 entries for two hardware addresses.
            using (NetworkMonitorData data = Load("wifi.pcap"))
            {
                Assert.False(data.CheckAddressMapping(true, false));
                Assert.True(data.CheckAddressMapping(false, true));
            }
        }

        [Fact]
        public void DumpWritesOneLinePerEntryInGridOrder()
        {
            // GetTempFileName creates an empty file, so the lines read back come only from the
            // dump.
            string dumpFile = Path.GetTempFileName();
            using (NetworkMonitorData data = Load("ethernet.pcap"))
            {
                data.DumpData(dumpFile);
            }

            // Lines follow grid order, without indent or a Summary line, as address, total bytes
            // and frames, sent bytes and frames, then received bytes and frames. The 710 bytes of
            // 00-11-22-33-44-01 are its IPs' 530 + 120 plus the 60-byte broadcast.
            Assert.Equal(new[]
            {
                "00-11-22-33-44-01,710,6,430,4,280,2", "192.168.1.10,530,4,250,2,280,2", "2001:db8::10,120,1,120,1,0,0",
                "00-11-22-33-44-02,420,3,200,1,220,2", "192.168.1.20,300,2,200,1,100,1", "2001:db8::20,120,1,0,0,120,1",
                "00-11-22-33-44-03,230,2,80,1,150,1", "192.168.1.30,230,2,80,1,150,1", "FF-FF-FF-FF-FF-FF,60,1,0,0,60,1"
            }, File.ReadAllLines(dumpFile));
            File.Delete(dumpFile);
        }

        [Fact]
        public void FilterCountsOnlyMatchingFrames()
        {
            using (TopUsers form = Open(Capture("ethernet.pcap"), "ipv4.SourceAddress == 192.168.1.30 OR arp"))
            {
                Assert.Equal(new[] { "00-11-22-33-44-01", "    192.168.1.10", "FF-FF-FF-FF-FF-FF",
                    "00-11-22-33-44-03", "    192.168.1.30", "Summary" }, Addresses(form));
                Assert.Equal(140u, Rows(form)[0][2]);
            }

            using (TopUsers form = Open(Capture("ethernet.pcap"), "ipv4.SourceAddress == 203.0.113.9"))
            {
                Assert.Equal(new[] { "Summary" }, Addresses(form));
                Assert.Equal("Frame times: none", Find<Label>(form, "labelFrameTimes").Text);
            }
        }

        [Fact]
        public void LoadCaptureRejectsMissingAndUnreadableFilesAndBadFilters()
        {
            string notCapture = Path.GetTempFileName();
            File.WriteAllText(notCapture, "not a capture file");
            using (NetworkMonitorData data = new NetworkMonitorData(null, TopUsers.OperationMode.Cumulative))
            {
                // A missing file and a text file without a pcap header must both raise
                // ParsingException.
                Assert.Throws<ParsingException>(() => data.LoadCapture(Capture("missing.pcap"), null, null, null));
                Assert.Throws<ParsingException>(() => data.LoadCapture(notCapture, null, null, null));
            }
            File.Delete(notCapture);

            using (NetworkMonitorData data = new NetworkMonitorData("tcp.port == 80", TopUsers.OperationMode.Cumulative))
            {
                // tcp.port is outside the stub's filter subset, so NmAddFilter rejects the filter
                // with an Error callback. The load is expected to throw and leave ErrorsExist set.
                Assert.Throws<ParsingException>(() => data.LoadCapture(Capture("ethernet.pcap"), null, null, null));
                Assert.True(NetworkMonitorData.ErrorsExist);
            }
        }
    }
}
