/*
 * Tests the NCF back end through FileServices. Opening the sample project gives its nodes, points
 * and zones in file order. Opening a missing or malformed project gives null instead of throwing.
 * Saving throws NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using Advanced.FileProcessing.NCF;
using Xunit;

namespace Advanced.FileProcessing.Tests
{
    public class NCFTests
    {
        /// <summary>
        /// Each test instance hands the service its own newly created, GUID-named folder under the
        /// temp path.
        /// </summary>
        private readonly FileServices files = new FileServices(new FileServiceNCF(
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName));

        [Fact]
        public void OpensNodesPointsAndZones()
        {
            NCFFile ncf = (NCFFile)files.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.ncf"), null, FileCompression.None);

            // Each expected string lists name, id, product code, protocol, panel zone and then
            // sector, in the order of the interpolation below.
            Assert.Equal(new[] { "P1 1 7 3 11 4", "P2 2 9 5 12 6" },
                ncf.Nodes.Select(n => $"{n.NodeName} {n.NodeId} {n.ProductCode} {n.Protocol} {n.PanelZone} {n.Sector}"));
            Assert.Equal(new[] { "Front door", "Stairwell" }, ncf.Nodes[0].Points.Select(p => p.LocationText));
            Assert.Equal(new[] { "1 Reception", "2 Stairs" }, ncf.Zones.Select(z => $"{z.Number} {z.Name}"));
        }

        [Fact]
        public void OpenGivesNullForAMissingOrBadFileAndSaveIsNotSupported()
        {
            string project = Path.GetTempFileName();
            Assert.Null(files.Open(project + ".missing", null, FileCompression.None));

            // The first file's only SITE entry carries just a protocol. The second names node N,
            // whose N.pcf section holds text that is not JSON.
            File.WriteAllText(project, "[SITE]\n0 {\"Protocol\":3}\n");
            File.WriteAllText(project + ".ncf", "[SITE]\n18 {\"NodeName\":\"N\"}\n[N.pcf]\n2 not json\n");
            // More failed opens than the stand-in has record files: each must close the one it read.
            for (int i = 0; i < 16; i++)
            {
                Assert.Null(files.Open(project, null, FileCompression.None));
                Assert.Null(files.Open(project + ".ncf", null, FileCompression.None));
            }
            // This good open after the loop shows that the repeated failures left the service
            // still able to read.
            Assert.Equal(2, ((NCFFile)files.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.ncf"), null, FileCompression.None)).Nodes.Count);

            // Save is rejected even for an empty NCFFile.
            Assert.Throws<NotSupportedException>(() => files.Save(project, null, FileCompression.None, new NCFFile()));
        }
    }
}
