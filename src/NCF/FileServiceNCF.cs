/*
 * Loads an NCF project through native ncf.dll calls into an NCFFile of nodes, points and zones;
 * saving is not supported. Open passes the project and a temp directory to OpenProject, then reads
 * the SITE record file, whose SiteNode records build the node list. It then reads each node's
 * NodeName.pcf file with currentNode set to that node. Each record arrives as JSON text with a
 * numeric id, and DeserialiseRecord applies it to the shared ncfFile and currentNode fields, so
 * those fields only hold meaning during an Open call. Any exception makes Open return null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.IO;

namespace Advanced.FileProcessing.NCF
{
    /// <summary>
    /// Target for NetOptions records; only Sector is read, and it is copied onto the current node.
    /// </summary>
    public class FileNetworkOptions
    {
        public byte Sector { get; set; }
    }

    /// <summary>
    /// Built from SiteNode JSON during the SITE pass; Protocol, PanelZone, Sector and Points are
    /// then filled from records in the node's own .pcf file.
    /// </summary>
    public class FileNode
    {
        /// <summary>
        /// This value plus ".pcf" is the file name Open reads for this node.
        /// </summary>
        public string NodeName { get; set; }
        public byte NodeId { get; set; }

        public byte ProductCode { get; set; }
        public byte Protocol { get; set; }
        public byte Sector { get; set; }
        public ushort PanelZone { get; set; }

        public List<FilePoint> Points { get; set; }

        /// <summary>
        /// Points starts empty so that PointDetails records can be appended to it.
        /// </summary>
        public FileNode()
        {
            Points = new List<FilePoint>();
        }
    }

    /// <summary>
    /// Used for both PanelDetails and PanelDetails2 records; the first supplies only Protocol to
    /// the current node and the second only PanelZone.
    /// </summary>
    public class FilePanelDetail
    {
        public byte NetworkId { get; set; }
        public byte PanelType { get; set; }
        public byte NumberOfLoops { get; set; }
        public byte Protocol { get; set; }
        public ushort PanelZone { get; set; }
    }

    /// <summary>
    /// Filled by name from PointDetails JSON. Members that are absent from the JSON keep their
    /// defaults, and byte members hold only 0 to 255.
    /// </summary>
    public class FilePoint
    {
        public byte NodeId { get; set; }
        public byte SectorId { get; set; }
        public byte Loop { get; set; }
        public byte Address { get; set; }
        public byte SubAddress { get; set; }

        public byte DetectorNumber { get; set; }
        public string LocationText { get; set; }
        public ushort Zone { get; set; }
        public byte InputDevice { get; set; }
        public byte OutputDevice { get; set; }
        public byte AnalogDevice { get; set; }
        public byte Action { get; set; }
        public byte Measurement { get; set; }
        public byte State { get; set; }
        public bool Enabled { get; set; }
        public int BaseMeasurement { get; set; }
        public byte InputLatched { get; set; }
        public byte InputAction { get; set; }
        public byte AllowDelays { get; set; }
        public byte AllowVariableThreshold { get; set; }
    public byte InputTrigger { get; set; }
    public byte SensitivityMode { get; set; }
    public byte Device { get; set; }
    }
    public class FileServiceNCF : IFileService
    {
        /// <summary>
        /// Values follow declaration order from 0 and the native id is cast straight to this enum:
        /// 2 is PointDetails, 3 ZoneDetails, 14 NetOptions, 18 SiteNode and 21 PanelDetails2.
        /// Reordering or inserting members changes which records are handled.
        /// </summary>
        private enum NCFRecordId
        {
            PanelDetails, CardDetails, PointDetails, ZoneDetails, ClockDetails,
            SSM, Passwords, PanelTextDetails, RingingStyle, OutputRule, FillerRecord, FileIdentifier, NetSectorRecord,
            NetZoneStateRecord, NetOptions, Event, Logic, ClockGate, SiteNode, AutoTests, TemporalPattern, PanelDetails2,
            DisableGroupText, HochikiTones, TCPIP1, TCPIP2, TCPIP3, TCPIP4, VersionInfo, LEDInfo, PointDetails2, PhoneBookEntry
        }

        /// <summary>
        /// The result being built by the current Open call; it is reset at the start of each call.
        /// </summary>
        private NCFFile ncfFile;
        /// <summary>
        /// The node whose .pcf file is being read; it is null during the SITE pass.
        /// </summary>
        private FileNode currentNode;
        /// <summary>
        /// Base directory; its temp subdirectory is passed to OpenProject, and SITE and the .pcf
        /// files are read from there.
        /// </summary>
        private string application_data_path;
        /// <summary>
        /// Strings are passed as ANSI char pointers using stdcall; after this call the record files
        /// are expected under destinationPath.
        /// </summary>
        [DllImport("ncf.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void OpenProject([MarshalAs(UnmanagedType.LPStr)]string sourceFileName, [MarshalAs(UnmanagedType.LPStr)]string destinationPath);

        /// <summary>
        /// Returns the handle through fileHandle; Open treats only a value above zero as an open
        /// file.
        /// </summary>
        [DllImport("ncf.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void OpenRecordFile(ref int fileHandle, [MarshalAs(UnmanagedType.LPStr)] string fileName);

        [DllImport("ncf.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void CloseRecordFile(int fileHandle);

        /// <summary>
        /// Returns true when a record was read and sets recordId and the JSON text in buffer; false
        /// ends the read loops. The bool is marshalled as a 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport("ncf.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern bool GetJSONStringForNextRecord(int fileHandle, ref int recordId, ref StringBuilder buffer);


        public FileServiceNCF(string application_data_path)
        {
            this.application_data_path = application_data_path;
        }
        public object Open(string filename, Type type, FileCompression compression)
        {
            int fileHandle = -1;
            bool ret;
            int recordId = -1;
            StringBuilder buffer;

            // Cleared first so that a missing file or a failure never returns the result of an
            // earlier call.
            ncfFile = null;
            currentNode = null;
            // A missing file returns null without calling the native library.
            if (File.Exists(filename))
            {

                try
                {
                    // Each read gets a new builder with capacity 400.
                    buffer = new StringBuilder(400);
                    // CreateDirectory does nothing if the directory already exists.
                    Directory.CreateDirectory(application_data_path + "\\temp");
                    ncfFile = new NCFFile();

                    OpenProject(filename, application_data_path + "\\temp");

                    // Read first because the node loop below iterates over the nodes that SiteNode
                    // records add; with no SiteNode records the loop does nothing and an NCFFile
                    // with no nodes is returned.
                    OpenRecordFile(ref fileHandle, application_data_path + "\\temp\\SITE");
                    // Only a positive handle counts as opened; CloseRecordFile is still called
                    // even when it stays -1, and when a record throws.
                    try
                    {
                        if (fileHandle > 0)
                        {
                            ret = GetJSONStringForNextRecord(fileHandle, ref recordId, ref buffer);

                            while (ret)
                            {
                                // The id is cast without checking; an id outside the enum, or one
                                // with no case, is ignored by DeserialiseRecord.
                                DeserialiseRecord((NCFRecordId)recordId, buffer.ToString());
                                buffer = new StringBuilder(400);
                                ret = GetJSONStringForNextRecord(fileHandle, ref recordId, ref buffer);
                            }
                        }
                    }
                    finally
                    {
                        CloseRecordFile(fileHandle);
                    }

                    // Nodes only gains entries from SiteNode records. A SiteNode record inside a
                    // .pcf file would change this list during the foreach, which throws and makes
                    // Open return null.
                    foreach (FileNode node in ncfFile.Nodes)
                    {
                        string fileName = node.NodeName + ".pcf";
                        // The native open does not write fileHandle when it fails, so it is reset
                        // first and a failed open is not taken for the already closed handle.
                        fileHandle = -1;
                        OpenRecordFile(ref fileHandle, application_data_path + "\\temp\\" + fileName);
                        try
                        {
                            if (fileHandle > 0)
                            {
                                buffer = new StringBuilder(400);
                                // Set before reading so that this node's records land on it; a
                                // node whose .pcf file fails to open keeps its SiteNode values.
                                currentNode = node;
                                ret = GetJSONStringForNextRecord(fileHandle, ref recordId, ref buffer);

                                while (ret)
                                {
                                    DeserialiseRecord((NCFRecordId)recordId, buffer.ToString());
                                    buffer = new StringBuilder(400);
                                    ret = GetJSONStringForNextRecord(fileHandle, ref recordId, ref buffer);
                                }
                            }
                        }
                        finally
                        {
                            CloseRecordFile(fileHandle);
                        }
                    }
                  }
                catch
                {
                    // Any exception, whether from the native calls or from JSON conversion,
                    // discards the partial result so that the caller gets null.
                    ncfFile = null;
                }
            }
            // Returns an NCFFile, or null for a missing file or any failure; type and compression
            // are ignored.
            return ncfFile;
        }
        public void Save(string filename, Type type, FileCompression compression, object obj)
        {
            // Only reading is implemented; every Save call throws.
            throw new NotSupportedException();
        }
        /// <summary>
        /// A new JavaScriptSerializer maps each record's JSON members onto properties by name. For
        /// example, id 2 with a point's JSON appends a FilePoint to currentNode.Points, while id 3
        /// adds a FileZone to ncfFile.Zones.
        /// </summary>
        private void DeserialiseRecord(NCFRecordId recordId, string buffer)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            switch (recordId)
            {
                // PanelDetails, PointDetails, PanelDetails2 and NetOptions all write to
                // currentNode, which is null during the SITE pass, so there they throw and Open
                // returns null.
                case NCFRecordId.PanelDetails:
                    {
                        FilePanelDetail pd = serializer.Deserialize<FilePanelDetail>(buffer);
                        currentNode.Protocol = pd.Protocol;
                        break;
                    }
                case NCFRecordId.PointDetails:
                    {
                        FilePoint pd = serializer.Deserialize<FilePoint>(buffer);
                        currentNode.Points.Add(pd);
                        break;
                    }
                // Zones go onto the file rather than a node, so this case works in either pass.
                case NCFRecordId.ZoneDetails:
                    {
                        FileZone zd = serializer.Deserialize<FileZone>(buffer);
                        ncfFile.Zones.Add(zd);
                        break;
                    }

                case NCFRecordId.PanelDetails2:
                    {
                        FilePanelDetail pd = serializer.Deserialize<FilePanelDetail>(buffer);
                        currentNode.PanelZone = pd.PanelZone;
                        break;
                    }
                // Adds a node that the .pcf loop in Open will visit.
                case NCFRecordId.SiteNode:
                    {
                        FileNode fn = serializer.Deserialize<FileNode>(buffer);
                        ncfFile.Nodes.Add(fn);
                        break;
                    }
                case NCFRecordId.NetOptions:
                    {
                        FileNetworkOptions options = serializer.Deserialize<FileNetworkOptions>(buffer);
                        currentNode.Sector = options.Sector;
                        break;
                    }
            }
        }
    }
}
