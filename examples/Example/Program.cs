/*
 * Reads a project file into an NCFFile through one FileServices front end, backed by
 * FileServiceNCF, and prints its nodes and zones. It then writes that same object through a second
 * front end, backed by FileServiceServiceTool, and reads it back.
 */
using System;
using System.IO;
using Advanced.FileProcessing;
using Advanced.FileProcessing.NCF;
using Advanced.FileProcessing.ServiceTool;

namespace Example
{
    /// <summary>
    /// Opens a project file (args[0]) through FileServiceNCF, prints its nodes and zones, then saves
    /// it as XML (args[1], gzip when it ends in .gz) and opens that back.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The NCF service always gets the same folder under the system temp directory, on
            // every run.
            FileServices project = new FileServices(new FileServiceNCF(Path.Combine(Path.GetTempPath(), "Advanced.FileProcessing")));
            NCFFile ncfFile = (NCFFile)project.Open(args[0], typeof(NCFFile), FileCompression.None);
            // A null result means the project could not be read, so the program exits with 1 and
            // nothing is saved.
            if (ncfFile == null)
            {
                Console.WriteLine("The project " + args[0] + " could not be read.");
                return 1;
            }
            foreach (FileNode node in ncfFile.Nodes)
            {
                Console.WriteLine("Node {0}: id {1}, product code {2}, protocol {3}, sector {4}, panel zone {5}, {6} points",
                    node.NodeName, node.NodeId, node.ProductCode, node.Protocol, node.Sector, node.PanelZone, node.Points.Count);
            }
            foreach (FileZone zone in ncfFile.Zones)
            {
                Console.WriteLine("Zone {0}: {1}", zone.Number, zone.Name);
            }

            FileServices xml = new FileServices(new FileServiceServiceTool());
            // Only the output name picks the compression. For example, "out.xml.gz" gives GZip and
            // "out.xml" gives None. The reopen below reuses this value so that it reads the file
            // the way it was written.
            FileCompression compression = args[1].EndsWith(".gz") ? FileCompression.GZip : FileCompression.None;
            xml.Save(args[1], typeof(NCFFile), compression, ncfFile);
            NCFFile saved = (NCFFile)xml.Open(args[1], typeof(NCFFile), compression);
            Console.WriteLine("Read back from {0}: {1} nodes, {2} zones", args[1], saved.Nodes.Count, saved.Zones.Count);
            return 0;
        }
    }
}
