/*
 * Result types for an NCF load: NCFFile holds the nodes and file-wide zones that
 * FileServiceNCF.Open fills in, and FileZone carries one ZoneDetails record.
 */
using System.Collections.Generic;

namespace Advanced.FileProcessing.NCF
{
    public class FileZone
    {
        public int Number { get; set; }
        public string Name { get; set; }
    }
    public class NCFFile
    {
        public string Name { get; set; }
        public List<FileNode> Nodes { get; set; }

        public List<FileZone> Zones { get; set; }

        /// <summary>
        /// Open uses this constructor, so Name stays empty; both constructors start with empty
        /// lists.
        /// </summary>
        public NCFFile()
        {
            Name = "";
            Nodes = new List<FileNode>();
            Zones = new List<FileZone>();
        }

        public NCFFile(string name)
        {
            Name = name;
            Nodes = new List<FileNode>();
            Zones = new List<FileZone>();
        }
    }
}
