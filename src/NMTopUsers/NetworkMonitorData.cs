using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

using Microsoft.NetworkMonitor;

using NetworkAddresses;
using TopUserExceptions;
using NMCaptureData;

using TopUserCharts;

namespace NMTopUsers
{
    internal class NetworkMonitorData : IDisposable
    {
        internal const UInt32 BitsPerByte = 8;

        /// <summary>
        /// The delegate is held in a static field so the garbage collector cannot collect it while
        /// the native parser still holds a pointer to it for callbacks.
        /// </summary>
        private static Microsoft.NetworkMonitor.ParserCallbackDelegate errorCallBack = new Microsoft.NetworkMonitor.ParserCallbackDelegate(ParserCallback);
        /// <summary>
        /// The error state is static, so it is shared by every instance; each new instance starts
        /// it again.
        /// </summary>
        private static bool errors = false;
        private static string errorList;

        private IntPtr parserNPLSetHandle = IntPtr.Zero;
        private IntPtr captureFileHandle = IntPtr.Zero;
        private IntPtr parserConfigHandle = IntPtr.Zero;
        private IntPtr parserHandle = IntPtr.Zero;

        /// <summary>
        /// The data store is static, so all instances share it, and each LoadCapture replaces the
        /// list for every instance.
        /// </summary>
        private static List<NetworkElement> machines;

        private UInt32 addrIPv4Count = 0;
        private UInt32 addrIPv6Count = 0;
        private UInt32 ethernetCount = 0;
        private UInt64 totalBytes = 0;
        private UInt32 totalFrames = 0;
        // Must keep track of Field IDs because it's how the NM API can refer to each data item and get it's
        // value from a frame.
        private UInt32 addrIPv4SourceID = 0;
        private UInt32 addrIPv4DestID = 0;
        private UInt32 addrIPv6SourceID = 0;
        private UInt32 addrIPv6DestID = 0;
        private UInt32 addrEthSourceID = 0;
        private UInt32 addrEthDestID = 0;
        private UInt32 addrWifiAPToClientSourceID = 0;
        private UInt32 addrWifiAPToClientDestID = 0;
        private UInt32 addrWifiClientToAPSourceID = 0;
        private UInt32 addrWifiClientToAPDestID = 0;

        // Used in the Grid display
        private bool disposed = false;
        private bool showIPv4 = false;
        private bool showIPv6 = false;
        private bool showEthernet = false;
        private TopUsers.OperationMode mode;

        private string combinedFilter;
        private string captureFileName;
        private UInt32 captureFrameCount;
        private UInt32 filterId;
        private UInt64 startingFrameTime;
        private UInt64 endingFrameTime;

        /// <summary>
        /// Constructor for the NetworkMonitorData object that loads the registered NPL parser sets.
        /// </summary>
        public NetworkMonitorData(string filter, TopUsers.OperationMode mode)
        {
            this.combinedFilter = filter;
            this.mode = mode;  // Store the geueral operation mode 
            errors = false;

            uint hr = NetmonAPI.NmLoadNplParser(null,
                NmNplParserLoadingOption.NmAppendRegisteredNplSets,
                errorCallBack, IntPtr.Zero, out this.parserNPLSetHandle);

            // Status 87 is not treated as fatal: the object is still built, but the static error
            // flag is set, and LoadCapture then refuses to load.
            if (hr != 0 && hr != 87)
            {
                throw new ParsingException("NmLoadNplParser(...) failed, errno = " + hr);
            }
            else if (hr == 87)
            {
                errors = true;
            }
        }
    
        /// <summary>
        /// The finalizer closes the native handles and the API directly before calling
        /// Dispose(false), because Dispose(false) itself only zeroes the fields.
        /// </summary>
        ~NetworkMonitorData()
        {
            NetmonAPI.NmCloseHandle(parserHandle);
            NetmonAPI.NmCloseHandle(parserConfigHandle);
            NetmonAPI.NmCloseHandle(parserNPLSetHandle);
            NetmonAPI.NmCloseHandle(captureFileHandle);
            NetmonAPI.NmApiClose();
            Dispose(false);
        }

        /// <summary>
        /// Return any errors accumulated by this object.
        /// </summary>
        public static string GetErrors
        {
            get { return errorList; }
        }

        public static bool ErrorsExist
        {
            get { return errors; }
        }

        /// <summary>
        /// The count includes only the address types currently shown, so it matches the number of
        /// slices CreatePieChart writes once FillGrid has set the show flags.
        /// </summary>
        private UInt32 TotalAddressCount
        {
            get
            {
                UInt32 addressCount = 0;
                if (showEthernet)
                {
                    addressCount += ethernetCount;
                }
                if (showIPv4)
                {
                    addressCount += addrIPv4Count;
                }
                if (showIPv6)
                {
                    addressCount += addrIPv6Count;
                }

                return addressCount;
            }
        }

        public string DisplayedFramesStartEndTimes
        {
            get 
            {
                // Until a frame is counted the start time is still at its largest value.
                if (startingFrameTime > endingFrameTime)
                {
                    return "Frame times: none";
                }
                DateTime startTime = FrameTimeToDateTimeConverter(startingFrameTime);
                DateTime endTime = FrameTimeToDateTimeConverter(endingFrameTime);
                return String.Format("Frame times: {0} to {1}",
                    startTime.ToString("G"), endTime.ToString("G"));
            }
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        } //Dispose

        /// <summary>
        /// Converts a Windows Network Monitor FILETIME timstamp to .Net DateTime format.
        /// Windows Network Monitor uses UTC files timestamps for each frame.
        /// </summary>
        /// <param name="frameTimestamp">UTC timestamp from a netmon capture.</param>
        /// <returns>.Net DateTime structure for the specified timestamp.</returns>
        private DateTime FrameTimeToDateTimeConverter(UInt64 frameTimestamp)
        {
            // Frame timestamps are FILETIME values in 100-nanosecond ticks.
            return DateTime.FromFileTimeUtc((long)frameTimestamp);
        }


        public void DumpData(string dumpFile)
        {
            // The dump lists each top-level entry followed by its sub-entries, in the same order
            // as the grid.
            StreamWriter sw = File.CreateText(dumpFile);

            // Iterate through all addresses;
            foreach (NetworkElement machine in machines)
            {
                machine.DumpRow(sw, mode);
                // Iterate through all IP to IP mappings
                foreach (NetworkElement addrPair in machine.SubNetworkElements)
                {
                    addrPair.DumpRow(sw, mode);
                }
            }
            sw.Close();
        }

        public PieChart CreatePieChart(bool enableEthernet, bool enableIPv4, bool enableIPv6)
        {
            // The nested chart is built only when hardware addresses are shown together with at
            // least one IP type; otherwise a flat chart of all shown addresses is built.
            if (enableEthernet && (enableIPv4 || enableIPv6))
            {
                double[] sliceSizes = new Double[ethernetCount];
                string[] sliceNames = new String[ethernetCount];

                // Find the Address order from GetRows
                // Needed so address slices are next to their related Ethernet address.
                double[] addrSliceSizes = new Double[TotalAddressCount];
                string[] addrSliceNames = new String[TotalAddressCount];

                int iEthCnt = 0;
                int iAddrCnt = 0;
                UInt32 remainingBytes;
                foreach (NetworkElement machine in machines)
                {
                    // We're only graphing Ethernet addresses because they are always unique.
                    // IP Addresses may not be on the same network.
                    if (machine.IsEthernetAddress() && showEthernet)
                    {
                        sliceNames[iEthCnt] = machine.DisplayAddress(mode);
                        sliceSizes[iEthCnt] = machine.TotalBytes;

                        // Keep track of the Etherent slice's data accountability
                        remainingBytes = machine.TotalBytes;

                        if (machine.SubNetworkElements.Count > 0)
                        {
                            foreach (NetworkElement addrPair in machine.SubNetworkElements)
                            {
                                if (addrPair.IsIPv4Address() && showIPv4 || addrPair.IsIPv6Address() && showIPv6)
                                {
                                    addrSliceSizes[iAddrCnt] = addrPair.TotalBytes;
                                    addrSliceNames[iAddrCnt] = addrPair.DisplayAddress(mode);
                                    iAddrCnt++;

                                    // Reduce the count of remaining bytes due to be unspecfied above
                                    remainingBytes -= addrPair.TotalBytes;
                                }
                            }
                        }
                        // Example: a hardware entry with 1000 bytes and IP entries of 600 and 300
                        // gives a "None" slice of 100.
                        if (remainingBytes > 0)
                        {
                            // The "None" slices are not counted in TotalAddressCount, so the inner
                            // array can fill up when several hardware entries have leftover bytes.
                            addrSliceSizes[iAddrCnt] = remainingBytes;
                            addrSliceNames[iAddrCnt] = "None";
                            iAddrCnt++;
                        }
                        iEthCnt++;
                    }
                }
                return new PieChart(sliceSizes, sliceNames, addrSliceSizes, addrSliceNames);
            }

            // Else, just supply the Chart with the pie information.
            double[] sizes = new Double[TotalAddressCount];
            string[] slices = new String[TotalAddressCount];

            int j = 0;
            foreach (NetworkElement machine in machines)
            {
                if (machine.IsEthernetAddress() && showEthernet)
                {
                    sizes[j] = machine.TotalBytes;
                    slices[j] = machine.DisplayAddress(mode);
                    j++;
                }
                foreach (NetworkElement addrPair in machine.SubNetworkElements)
                {
                    if (addrPair.IsIPv4Address() && showIPv4 || addrPair.IsIPv6Address() && showIPv6)
                    {
                        sizes[j] = addrPair.TotalBytes;
                        slices[j] = addrPair.DisplayAddress(mode);
                        j++;
                    }
                }
            }
            return new PieChart(sizes, slices);
        } //CreatePieChart


        /// <summary>
        /// After the data store is loaded, the program must check to ensure all IPv4 and IPv6 address can be 
        /// uniquely mapped to an Ethernet MAC address.  Eg. Two IPv4 addresses from the same Ethernet address.
        /// </summary>
        /// <param name="doIPv4">Include IPv4</param>
        /// <param name="doIPv6">Include IPv6</param>
        /// <returns></returns>
        public bool CheckAddressMapping(bool doIPv4, bool doIPv6)
        {
            // IP addresses can map one-to-one onto hardware addresses only if there are no more of
            // them than hardware addresses; for example, 5 IPv4 addresses with 3 hardware
            // addresses fails.
            if ((doIPv4 && (addrIPv4Count > ethernetCount)) ||
                (doIPv6 && (addrIPv6Count > ethernetCount)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Given the IP, and Ethernet check boxes, fill the dataGridView with the approprate addresses.
        /// </summary>
        /// <param name="grid">The data grid view</param>
        /// <param name="showIPv4">Show IPv4 address</param>
        /// <param name="showIPv6">Show IPv6 address</param>
        /// <param name="showEthernet">Show Ethernet address</param>
        public void FillGrid(DataGridView grid, bool showIPv4, bool showIPv6, bool showEthernet, bool tree)
        {
            grid.Rows.Clear();

            // Set the grid state, needed for future reference
            this.showIPv4 = showIPv4;
            this.showIPv6 = showIPv6;
            this.showEthernet = showEthernet;

            // Store the actual frame start and end times
            UInt64 startFrameTime = UInt64.MaxValue;
            UInt64 endFrameTime = UInt64.MinValue;

            // For Totals Row, do this
            UInt32 totalRecvBytes = 0;
            UInt32 totalSentBytes = 0;
            UInt32 totalRecvFrames = 0;
            UInt32 totalSentFrames = 0;

            {
                UInt32 entryNum = 1;  // Row counter for returned elements
                foreach (NetworkElement machine in machines)
                {
                    if ((machine.IsIPv4Address() && showIPv4) ||
                        (machine.IsIPv6Address() && showIPv6) ||
                        (machine.IsEthernetAddress() && showEthernet))
                    {
                        // Set start and end capture times for grid at bottom of interface
                        if (startFrameTime == UInt64.MaxValue) { startFrameTime = machine.SentStartTime; }
                        if (endFrameTime < machine.ReceiveEndTime) { endFrameTime = machine.ReceiveEndTime; }
                        
                        // Tally the interface totals
                        totalRecvBytes += machine.RecvBytes;
                        totalSentBytes += machine.SentBytes;
                        totalRecvFrames += machine.RecvFrames;
                        totalSentFrames += machine.SentFrames;

                        grid.Rows.Add(machine.GetRow(mode, entryNum, false));
                        entryNum++;
                    }
                    foreach (NetworkElement addrPair in machine.SubNetworkElements)
                    {
                        if ((addrPair.IsIPv4Address() && showIPv4) ||
                            (addrPair.IsIPv6Address() && showIPv6) ||
                            (addrPair.IsEthernetAddress() && showEthernet))
                        {
                            // Set start and end capture times for grid at bottom of interface
                            if (startFrameTime == UInt64.MaxValue) { startFrameTime = addrPair.SentStartTime; }
                            if (endFrameTime < addrPair.ReceiveEndTime) { endFrameTime = addrPair.ReceiveEndTime; }

                            // Tally the interface totals
                            totalRecvBytes += addrPair.RecvBytes;
                            totalSentBytes += addrPair.SentBytes;
                            totalRecvFrames += addrPair.RecvFrames;
                            totalSentFrames += addrPair.SentFrames;

                            grid.Rows.Add(addrPair.GetRow(mode, entryNum, tree));
                            entryNum++;
                        }
                    }
                }

                // Finish starting and ending time calculations by getting the elapsed frame time.
                UInt64 elapsedTime = endFrameTime - startFrameTime;
                // The overall throughput uses the capture-wide byte total, not the shown rows; it
                // is computed but not placed in the summary row.
                double throughputBps = CalcThroughput.Throughput(totalBytes, elapsedTime);
                double throughputRecvBps = CalcThroughput.Throughput(totalRecvBytes, elapsedTime);
                double throughputSentBps = CalcThroughput.Throughput(totalSentBytes, elapsedTime);
                // Each shown frame is counted once as sent and once as received, so this total is
                // about twice the shown bytes.
                UInt32 totalOctets = totalSentBytes + totalRecvBytes;
                UInt32 totalPackets = totalSentFrames + totalRecvFrames;

                // In both modes, calculate the percentages for displayed rows.
                {
                    double percentage;
                    Int32 i;
                    for (i = 0; i < grid.Rows.Count; i++)
                    {
                        // Cell 2 must hold a boxed uint; any other type there makes the unboxing
                        // cast throw.
                        percentage = (uint)grid.Rows[i].Cells[2].Value;
                        // A zero total gives 0% instead of dividing by zero; the unsigned
                        // comparison with <= only matches zero.
                        if (totalOctets <= 0)
                        {
                            percentage = 0.0;
                        }
                        else
                        {
                            // Example: a row with 250 bytes out of 1000 total gets 25.0 in cell 3.
                            percentage = (100.0 * percentage) / totalOctets;
                        }
                        grid.Rows[i].Cells[3].Value = percentage;

                        if (totalSentBytes <= 0)
                        {
                            percentage = 0.0;
                        }
                        else
                        {
                            percentage = (100.0 * (uint)grid.Rows[i].Cells[5].Value) / totalSentBytes;
                        }
                        grid.Rows[i].Cells[6].Value = percentage;

                        if (totalRecvBytes <= 0)
                        {
                            percentage = 0.0;
                        }
                        else
                        {
                            percentage = (100.0 * (uint)grid.Rows[i].Cells[9].Value) / totalRecvBytes;
                        }
                        grid.Rows[i].Cells[10].Value = percentage;
                    }

                    // The summary row is added after the percentage loop, so it is left out of the
                    // loop and keeps its fixed 100 values.
                    object[] summaryRow = { "*Summary", "Summary", totalOctets, 100.000, totalPackets, totalSentBytes, 100.000, totalSentFrames, throughputSentBps, totalRecvBytes, 100.000, totalRecvFrames, throughputRecvBps, elapsedTime, 0u };
                    grid.Rows.Add(summaryRow);
                }
            }
        } //FillGrid

        /// <summary>
        /// Uses Network Monitor API to load a specified network capture file.
        /// </summary>
        /// <param name="fileName">capture filename</param>
        /// <param name="statusLabel">label to update with the file loading status.</param>
        /// <param name="progressBar">progress bar to update while loading</param>
        /// <param name="tp">form to refresh while loading</param>
        /// <returns>If returning from a successful file load, return true.</returns>
        public bool LoadCapture(string fileName, ToolStripStatusLabel statusLabel, ToolStripProgressBar progressBar, TopUsers tp)
        {
            captureFileName = fileName;

            if (errors)     // If there's an existing error...
            {
                return false;
            }

            // Create a new data store before loading any new data
            machines = new List<NetworkElement>();

            if (statusLabel != null)
                statusLabel.Text = "Loading Parsers...";

            if (progressBar != null)
                progressBar.Value = progressBar.Minimum + (progressBar.Maximum - progressBar.Minimum) / 2;

            // Refresh the form so the status is shown
            if (tp != null)
                tp.Refresh();

            try
            {
                // The parser has to exist before the frames are parsed, because ParseData uses
                // parserHandle and the field IDs set here.
                CreateParser();
            }
            // If the parser creator threw an exception, pass it onward
            catch (ParsingException)
            {
                throw;
            }

            if (progressBar != null)
                progressBar.Value = progressBar.Maximum;

            // Open the capture with the Network Monitor API
            uint hr;
            hr = NetmonAPI.NmOpenCaptureFile(this.captureFileName, out this.captureFileHandle);
            if (hr != 0)
            {
                throw new ParsingException(String.Format(CultureInfo.CurrentCulture, "Error loading file {0}", this.captureFileName));
            }

            if (statusLabel != null)
                statusLabel.Text = "Loading Capture...";

            // Refresh the form so the status is shown
            if (tp != null)
                tp.Refresh();

            this.ParseData(progressBar);

            return true;
        } //LoadCapture

        /// <summary>
        /// First checks to ensure object has been disposed before allowing garbage collection.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // The flag is set first, so a second call to Dispose, or the finalizer after
                // SuppressFinalize is skipped, does not close the handles again.
                this.disposed = true;       // This object has now been disposed

                if (disposing)
                {
                    NetmonAPI.NmCloseHandle(this.parserNPLSetHandle);
                    NetmonAPI.NmCloseHandle(this.captureFileHandle);
                    NetmonAPI.NmCloseHandle(this.parserConfigHandle);
                    NetmonAPI.NmCloseHandle(this.parserHandle);
                }

                // The handles are zeroed on both paths, so later close calls get IntPtr.Zero
                // instead of a stale handle.
                this.parserNPLSetHandle = IntPtr.Zero;
                this.captureFileHandle = IntPtr.Zero;
                this.parserConfigHandle = IntPtr.Zero;
                this.parserHandle = IntPtr.Zero;
            } 
        } //Dispose

        /// <summary>
        /// A simple Network Monitor parser callback
        /// </summary>
        /// <param name="callerContext">Calling context</param>
        /// <param name="statusCode">Status return code</param>
        /// <param name="description">Description of status problem</param>
        /// <param name="type">Message type</param>
        private static void ParserCallback(IntPtr callerContext, UInt32 statusCode, string description, NmCallbackMsgType type)
        {
            // Every message is appended to the list; an error sets the flag and a later message
            // leaves it set.
            errorList += description + "\n";
            if (type == NmCallbackMsgType.Error)
                errors = true;
            return;
        } //ParserCallback

        /// <summary>
        /// Using the Network Monitor API, creates a parser from the specified configuration and protocol (NPL) data store.
        /// </summary>
        /// <returns>true if the parser was successfully created</returns>
        private bool CreateParser()
        {
            uint hr;

            hr = NetmonAPI.NmCreateFrameParserConfiguration(this.parserNPLSetHandle, errorCallBack, IntPtr.Zero, out this.parserConfigHandle);
            if (hr != 0)
            {
                throw new ParsingException("NmCreateFrameParserConfiguration(...) failed, errno = " + hr);
            }

            // Conversation tracking is turned on before any fields or filters are added and before
            // the frame parser is created.
            hr = NetmonAPI.NmConfigConversation(this.parserConfigHandle, NmConversationConfigOption.None, true);
            if (hr != 0)
            {
                throw new ParsingException("NmConfigConversation(...) failed, errno = " + hr);
            }

            if (!String.IsNullOrEmpty(this.combinedFilter))
            {
                hr = NetmonAPI.NmAddFilter(this.parserConfigHandle, this.combinedFilter, out this.filterId);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddFilter(...) failed, errnor = " + hr);
                }
            }

            try
            {
                // Now add the specific properties we are interested
                this.AddDataFields();

                // Create a parser with the given context and configuration
                hr = NetmonAPI.NmCreateFrameParser(this.parserConfigHandle, out this.parserHandle, NmFrameParserOptimizeOption.ParserOptimizeNone);
                if (hr != 0)
                {
                    throw new ParsingException("NNmCreateFrameParser(...) failed, errno = " + hr);
                }
            }
            catch (ParsingException)
            {
                throw;
            }

            return true;
        } //CreateParser

        /// <summary>
        /// Using the Network Monitor API, adds 10 specific data fields to search for in a capture file.
        /// </summary>
        private void AddDataFields()
        {
            try
            {
                // Each field ID returned here is the key used later to read that field from a
                // parsed frame.
                uint hr = NetmonAPI.NmAddField(this.parserConfigHandle, "ipv4.SourceAddress", out this.addrIPv4SourceID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }
                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "ipv4.DestinationAddress", out this.addrIPv4DestID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }

                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "ipv6.SourceAddress", out this.addrIPv6SourceID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }
                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "ipv6.DestinationAddress", out this.addrIPv6DestID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }

                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "ethernet.SourceAddress", out this.addrEthSourceID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }
                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "ethernet.DestinationAddress", out this.addrEthDestID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }

                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "WiFi.Data.APToClient.SA", out this.addrWifiAPToClientSourceID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }
                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "WiFi.Data.APToClient.DA", out this.addrWifiAPToClientDestID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }

                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "WiFi.Data.ClientToAP.SA", out this.addrWifiClientToAPSourceID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }
                hr = NetmonAPI.NmAddField(this.parserConfigHandle, "WiFi.Data.ClientToAP.DA", out this.addrWifiClientToAPDestID);
                if (hr != 0)
                {
                    throw new ParsingException("NmAddField(...) failed, errnor = " + hr);
                }
            }
            catch (ParsingException)
            {
                throw;
            }
        } //AddDataFields

        /// <summary>
        /// Take a newly parsed frame and store any new addresses or data for the frame to the data store.
        /// </summary>
        /// <param name="from">The 'from' hardware address.</param>
        /// <param name="to">The 'to' hardware address.</param>
        /// <param name="frameLength">Length of the frame</param>
        /// <param name="frameTimeStamp">Timestamp, from the rawFrame, of the frame.</param>
        private void AddOrCreate(Address from, Address to, UInt32 frameLength, UInt64 frameTimeStamp)
        {
            NetworkElement machine;     // A primary address, such as Ethernet

            // Each frame has and updated timestamp
            if (frameTimeStamp < startingFrameTime)
            { startingFrameTime = frameTimeStamp; }
            if (frameTimeStamp > endingFrameTime)
            { endingFrameTime = frameTimeStamp; }  

            // Unidirectional
            if (this.mode == TopUsers.OperationMode.Cumulative)
            {
                // In cumulative mode, each address gets one entry keyed on its own address, so a
                // frame counts as sent for the source entry and as received for the destination
                // entry.
                machine = machines.Find(m => m.MatchFromAddress(from));
                if (machine == null)
                {
                    // Not existant, add both an Ethernet and IPv4 address
                    machine = new NetworkElement(from, Direction.Forward, frameLength, frameTimeStamp);

                    // Up the address counter.
                    if (from is MachineAddress)
                    {
                        ethernetCount++;
                    }
                    if (from is IPv4Address)
                    {
                        addrIPv4Count++;
                    }
                    if (from is IPv6Address)
                    {
                        addrIPv6Count++;
                    }

                    // Save the data
                    machines.Add(machine);
                }
                else      // else, the hardware pair exists...
                {
                    machine.AddFrame(Direction.Forward, frameLength, frameTimeStamp);
                }

                // Second, check to see if the To address is already in the data store
                machine = machines.Find(m => m.MatchFromAddress(to));
                if (machine == null)
                {
                    machine = new NetworkElement(to, Direction.Reverse, frameLength, frameTimeStamp);


                    // Up the address counter.
                    if (to is MachineAddress)
                    {
                        ethernetCount++;
                    }
                    if (to is IPv4Address)
                    {
                        addrIPv4Count++;
                    }
                    if (to is IPv6Address)
                    {
                        addrIPv6Count++;
                    }
                    // Save the data
                    machines.Add(machine);
                } // add a new one
                else      // else, the hardware pair exists...
                {
                    machine.AddFrame(Direction.Reverse, frameLength, frameTimeStamp);
                }
            }
            else
            {
                // Second, check to see if the hardware address pair is already in the data store
                machine = machines.Find(m => m.MatchFromAddress(from) && m.MatchToAddress(to));
                if (machine != null)
                {
                    // Update data forward
                    machine.AddFrame(Direction.Forward, frameLength, frameTimeStamp);
                }// else if the address is not found transposed, increment and store
                else if ((machine = machines.Find(m => m.MatchFromAddress(to) && m.MatchToAddress(from))) != null)
                {
                    // Update data in reverse direction
                    machine.AddFrame(Direction.Reverse, frameLength, frameTimeStamp);
                }// else, create and store a new IP to IP address pair entry
                else
                {
                    machine = new NetworkElement(from, to, Direction.Forward, frameLength, frameTimeStamp);

                    // Increment counters...
                    if (from is MachineAddress)
                    {
                        ethernetCount++;
                    }
                    if (from is IPv4Address)
                    {
                        addrIPv4Count++;
                    }
                    if (from is IPv6Address)
                    {
                        addrIPv6Count++;
                    }
                    // Save the data
                    machines.Add(machine);
                }
            }
            return;
        } //AddOrCreate

        /// <summary>
        /// AddOrCreates an IP address with transposability knowledge between Ethernet addresses
        /// </summary>
        /// <param name="from">Source address</param>
        /// <param name="to">Dest address</param>
        /// <param name="frameLength">Length of the received frame</param>
        /// <param name="frameTimeStamp">Timestamp of the frame</param>
        /// <param name="ethernetFromAddress">Corresponding From-Ethernet address</param>
        /// <param name="ethernetToAddress">Corresponding To-Ethernet address</param>
        private void AddOrCreateWithEthernet(Address from, Address to, UInt32 frameLength, UInt64 frameTimeStamp, Address ethernetFromAddress, Address ethernetToAddress)
        {
            bool ipv4 = false;
            bool ipv6 = false;

            NetworkElement machine;     // A primary address, such as Ethernet
            NetworkElement subaddr;     // A sub-address, such as IPv4, or IPv6

            // The address family is taken from the From address alone, and the To address is
            // assumed to share it.
            if (from is IPv4Address)
            {
                ipv4 = true;
            }
            else if (from is IPv6Address)
            {
                ipv6 = true;
            }

            // Each frame has an updated time stamp
            if (frameTimeStamp < startingFrameTime)
            { startingFrameTime = frameTimeStamp; }
            if (frameTimeStamp > endingFrameTime)
            { endingFrameTime = frameTimeStamp; }  

            // Unidirectional
            if (this.mode == TopUsers.OperationMode.Cumulative)
            {
                // First, check to see if the hardware address is already in the data store
                machine = machines.Find(m => m.MatchFromAddress(ethernetFromAddress));
                if (machine == null)
                {
                    // SHOULD NOT HAPPEN!
                    // Pretty sure this shouldn't happen since the parser and capture are talking
                    // and only know the Ethernet Addresses in the capture, so how could we have an
                    // IP, but no Ethernet?
                    throw new ParsingException("AddOrCreateWithEthernet didn't find an ethernet address.");
                }

                // Look in the Ethernet source for a matching IP signifier.
                subaddr = machine.FindNetworkElementByIP(from);
                if (subaddr == null)
                {
                    // Create an Address key, update the count of IP addresses, and store
                    if (ipv4)
                    {
                        addrIPv4Count++;
                    }
                    if (ipv6)
                    {
                        addrIPv6Count++;
                    }

                    machine.AddNetworkElementIP(from, Direction.Forward, frameLength, frameTimeStamp);
                }
                else      // else, the hardware pair exists...
                {
                    subaddr.AddFrame(Direction.Forward, frameLength, frameTimeStamp);
                }

                machine = machines.Find(m => m.MatchFromAddress(ethernetToAddress));
                if (machine == null)
                {
                    // SHOULD NOT HAPPEN!
                    // Pretty sure this shouldn't happen since the parser and capture are talking
                    // and only know the Ethernet Addresses in the capture, so how could we have an
                    // IP, but no Ethernet?
                    throw new ParsingException("AddOrCreateWithEthernet didn't find an ethernet address.");
                }
                                
                // Now check the destination IP address
                subaddr = machine.FindNetworkElementByIP(to);
                if (subaddr == null)
                {
                    // Create an Address key, update the count of IP addresses, and store
                    if (ipv4)
                    {
                        addrIPv4Count++;
                    }
                    if (ipv6)
                    {
                        addrIPv6Count++;
                    }

                    machine.AddNetworkElementIP(to, Direction.Reverse, frameLength, frameTimeStamp);
                } 
                else      // else, the address exsists, update the data
                {
                    subaddr.AddFrame(Direction.Reverse, frameLength, frameTimeStamp);
                }
            } // Bidirectional
            else            
            {

                // First, check to see if the hardware address is already in the data store
                machine = machines.Find(m => m.MatchFromAddress(ethernetFromAddress) && m.MatchToAddress(ethernetToAddress));
                if (machine != null)
                {
                    subaddr = machine.FindNetworkElementByIPPair(from, to);
                    if (subaddr == null)
                    {
                        // Create an Address key, update the count of IP addresses, and store
                        subaddr = new NetworkElement(from, to, Direction.Forward, frameLength, frameTimeStamp);
                        if (ipv4)
                        {
                            addrIPv4Count++;
                        }
                        if (ipv6)
                        {
                            addrIPv6Count++;
                        }

                        machine.SubNetworkElements.Add(subaddr);
                    }
                    else      // else, the pair exists, update the data in the forward direction
                    {
                        subaddr.AddFrame(Direction.Forward, frameLength, frameTimeStamp);
                    }
                }
                // else if the address was not found in the forward direction, search for a match in the reverse.
                else
                {
                    machine = machines.Find(m => m.MatchFromAddress(ethernetToAddress) && m.MatchToAddress(ethernetFromAddress));
                    if (machine != null)
                    {
                        subaddr = machine.FindNetworkElementByIPPair(to, from);
                        if (subaddr == null)
                        {
                            // Create an Address key, update the count of IP addresses, and store
                            subaddr = new NetworkElement(to, from, Direction.Reverse, frameLength, frameTimeStamp);
                            if (ipv4)
                            {
                                addrIPv4Count++;
                            }
                            if (ipv6)
                            {
                                addrIPv6Count++;
                            }

                            machine.SubNetworkElements.Add(subaddr);
                        } else
                        {
                            subaddr.AddFrame(Direction.Reverse, frameLength, frameTimeStamp);
                        }
                    }
                    else        // else, the Ethernet address pair is not in the data store
                    {
                        throw new ParsingException("AddOrCreateWithEthernet didn't find an ethernet address.");
                    }
                }
            }
            return;
        } //AddOrCreateWithEthernet

        /// <summary>
        /// Iterate through the frames in the full capture, parsing each frame and storing its addresses.
        /// </summary>
        private void ParseData(ToolStripProgressBar progressBar)
        {
            // The start time begins at the largest possible value and the end time at zero, so the
            // first accepted frame sets both bounds.
            this.totalBytes = 0;
            this.startingFrameTime = ulong.MaxValue;
            this.endingFrameTime = 0;

            // Count total number of frames in file.
            uint hr;

            hr = NetmonAPI.NmGetFrameCount(this.captureFileHandle, out this.captureFrameCount);
            if (hr != 0)
            {
                throw new ParsingException("NmGetFrameCount(...)failed : " + hr);
            }

            if (progressBar != null)
            {
                progressBar.Visible = true;
                progressBar.Minimum = 0;
                progressBar.Maximum = (int)this.captureFrameCount;
                progressBar.Value = 0;
            }

            for (UInt32 i = 0; i < this.captureFrameCount; ++i)
            {
                // The progress bar and message pump are updated only every 20 frames, which keeps
                // the UI responsive without paying for DoEvents on every frame.
                if (i % 20 == 0 && progressBar != null)
                {
                    progressBar.Value = (int)i;

                    // DoEvents lets the form repaint and handle input during a long load, so UI
                    // events can run while parsing is still in progress.
                    Application.DoEvents();
                }

                // Frame
                IntPtr rawFrame = IntPtr.Zero;
                hr = NetmonAPI.NmGetFrame(this.captureFileHandle, i, out rawFrame);
                if (hr != 0)
                {
                    throw new ParsingException("NmGetFrame(" + i.ToString(CultureInfo.CurrentCulture) + ")failed : " + hr);
                }

                IntPtr parsedFrame = IntPtr.Zero;
                IntPtr parsedFramesListHandle = IntPtr.Zero;
                hr = NetmonAPI.NmParseFrame(this.parserHandle, rawFrame, i, NmFrameParsingOption.UseFrameNumberParameter | NmFrameParsingOption.FieldDisplayStringRequired, out parsedFrame, out parsedFramesListHandle);

                if (hr != 0)
                {
                    throw new ParsingException("NmParseFrame(...) failed, status = " + hr);
                }

                bool filterResult = false;

                // Filter 
                if (!String.IsNullOrEmpty(this.combinedFilter))
                {
                    hr = NetmonAPI.NmEvaluateFilter(parsedFrame, this.filterId, out filterResult);

                    if (hr != 0)
                    {
                        throw new ParsingException("NmEvaluateFilter failed, status = " + hr);
                    }
                }
                else
                {
                    filterResult = true;
                }


                if (filterResult)
                {
                    uint frameLength = 0;
                    hr = NetmonAPI.NmGetRawFrameLength(rawFrame, out frameLength);
                    if (hr != 0)
                    {
                        throw new ParsingException("NMGetRawFrameLength failed, status = " + hr);
                    }

                    this.totalFrames++;
                    // Frame lengths are summed into a UInt64, so large captures do not wrap.
                    this.totalBytes += frameLength;

                    UInt64 frameTimeStamp;
                    hr = NetmonAPI.NmGetFrameTimeStamp(parsedFrame, out frameTimeStamp);
                    if (hr != 0)
                    {
                        throw new ParsingException("NmGetFrameTimeStamp failed, status = " + hr);
                    }

                    // Now add the raw data using the proper ethernet address as identifyers.
                    MachineAddress ethFromAddr;
                    MachineAddress ethToAddr;

                    // Confirm an Ethernet receiver
                    ethFromAddr = new MachineAddress(parsedFrame, this.addrEthSourceID);
                    ethToAddr = new MachineAddress(parsedFrame, this.addrEthDestID);
                    if (ethFromAddr.IsValid() && ethToAddr.IsValid())
                    {
                        this.AddOrCreate(ethFromAddr, ethToAddr, frameLength, frameTimeStamp);
                    }
                    else // assume a Wireless AP
                    {
                        ethFromAddr = new MachineAddress(parsedFrame, this.addrWifiAPToClientSourceID);
                        ethToAddr = new MachineAddress(parsedFrame, this.addrWifiAPToClientDestID);
                        if (ethFromAddr.IsValid() && ethToAddr.IsValid())
                        {
                            // Wireless frames are recorded as Ethernet ones: the source address goes
                            // in as the From address and the destination as the To address.
                            this.AddOrCreate(ethFromAddr, ethToAddr, frameLength, frameTimeStamp);
                        }
                        else // assume a Wireless Client
                        {
                            ethFromAddr = new MachineAddress(parsedFrame, this.addrWifiClientToAPSourceID);
                            ethToAddr = new MachineAddress(parsedFrame, this.addrWifiClientToAPDestID);
                            if (ethFromAddr.IsValid() && ethToAddr.IsValid())
                            {
                                // The client-to-AP case keeps the same order, matching the
                                // AP-to-client branch above.
                                this.AddOrCreate(ethFromAddr, ethToAddr, frameLength, frameTimeStamp);
                            }
                        }
                    }

                    // Is the empty Ethernet Address detected?
                    if (ethFromAddr.Display != null && ethToAddr.Display != null)
                    {
                        // Confirm an IPv4 receiver
                        IPv4Address ipv4FromAddr = new IPv4Address(parsedFrame, this.addrIPv4SourceID);
                        IPv4Address ipv4ToAddr = new IPv4Address(parsedFrame, this.addrIPv4DestID);
                        if (ipv4FromAddr.IsValid() && ipv4ToAddr.IsValid())
                        {
                            // AddOrCreateWithEthernet throws if the hardware entry is missing, so
                            // the hardware address must have been stored by AddOrCreate earlier in
                            // this same frame.
                            this.AddOrCreateWithEthernet(ipv4FromAddr, ipv4ToAddr, frameLength, frameTimeStamp, ethFromAddr, ethToAddr);
                        }

                        // Check for an IPv6 receiver
                        IPv6Address ipv6FromAddr = new IPv6Address(parsedFrame, this.addrIPv6SourceID);
                        IPv6Address ipv6ToAddr = new IPv6Address(parsedFrame, this.addrIPv6DestID);
                        if (ipv6FromAddr.IsValid() && ipv6ToAddr.IsValid())
                        {
                            // A frame carrying both valid IPv4 and IPv6 addresses is tallied under
                            // both, so its length is counted once per address family.
                            this.AddOrCreateWithEthernet(ipv6FromAddr, ipv6ToAddr, frameLength, frameTimeStamp, ethFromAddr, ethToAddr);
                        }
                    }
                }

                // Both handles are closed for every frame, including frames the filter rejected,
                // so no per-frame handle outlives its loop pass.
                NetmonAPI.NmCloseHandle(parsedFrame);
                NetmonAPI.NmCloseHandle(rawFrame);
            }
        } //ParseData
    } //NetworkMonitorData class
} //NMTopUsers namespace
