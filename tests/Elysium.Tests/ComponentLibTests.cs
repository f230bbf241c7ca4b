/*
 * Tests the component library's model of CAD assembly structures. It covers loading MCX XML into a
 * graph of components, instances and references, and writing MCX through the builder methods and
 * reading it back, also via DataContractSerializer. It also tests merging two documents, ProE
 * revision-suffixed file names, the SQLite database written by IncrementalDb, and parsing of
 * source system names. Property mapping directions and AutoRemoveFile cleanup are covered too.
 * Each test instance gets its own temporary folder, created in the constructor and deleted with
 * its contents in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Elysium.ComponentLib;
using Mono.Data.Sqlite;
using Xunit;

namespace Elysium.Tests
{
    public class ComponentLibTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "complib-" + Guid.NewGuid().ToString("N"));

        public ComponentLibTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Top assembly with two instances of bolt and an external reference to plate, a bolt part
        /// that owns a simulation, and a plain plate part. Among the top's user attributes are two
        /// $Pdm entries that feed ComponentIncompletelyLoaded. Each doubled backslash in the C#
        /// text is one backslash in the XML.
        /// </summary>
        private const string Mcx =
            "<Package SourceSystemName='SolidWorks2020' TargetSystemName='ENF' TopComponentName='top'><ComponentArray>" +
            "<Component Type='ElAssembly' Name='top' SourceCADFileName='C:\\m\\top.sldasm' TargetRelativePath='.\\out\\top.asm' ComponentNo='A-1'>" +
            "<UserAttributeArray><UserAttribute><Name value='Color'/><Value Type='string' value='red'/></UserAttribute>" +
            "<UserAttribute><Name value='$PdmComponentIncompletelyLoaded'/><Value Type='string' value='C:\\m\\lost.sldprt'/></UserAttribute>" +
            "<UserAttribute><Name value='$PdmFemMasterCadPart'/><Value Type='string' value=''/></UserAttribute></UserAttributeArray>" +
            "<InstanceArray><Instance Ref='bolt:_P_' UserName='bolt-1'><XForm Elements='1 0 0 0 0 1 0 0 0 0 1 0 5 0 0 1'/></Instance>" +
            "<Instance Ref='bolt:_P_' UserName='bolt-2'/></InstanceArray>" +
            "<ReferenceComponents><Component Type='ElPart' Name='plate'/></ReferenceComponents></Component>" +
            "<Component Type='ElPart' Name='bolt' SourceCADFileName='C:\\m\\bolt.sldprt' TranslationMode='TS_SYNCHRONIZED'>" +
            "<Simulation Name='study' SourceCADFileName='C:\\m\\study.sim'/></Component>" +
            "<Component Type='ElPart' Name='plate' SourceCADFileName='C:\\m\\plate.sldprt'/>" +
            "</ComponentArray></Package>";

        private static McxDocument Load(string xml, string outputDirectory = null)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // outputDirectory is passed through, and TargetRelativePath is resolved against it.
            return McxDocument.LoadMcx(doc, "", outputDirectory, null);
        }

        [Fact]
        public void LoadMcxBuildsTheComponentGraph()
        {
            var mcx = Load(Mcx, "/out");

            var top = mcx.TopComponent;
            Assert.Equal("top", top.ComponentName);
            Assert.Equal("SolidWorks2020", mcx.OriginalCadName);
            Assert.True(mcx.IsCapturer);
            // The leading ".\" of the relative path is dropped and the rest is joined to "/out".
            // Its inner backslash stays as written.
            Assert.Equal(Path.Combine("/out", "out\\top.asm"), top.TargetCadFilePath);
            Assert.Equal("red", top.UserAttributes["Color"].Value);
            // The ComponentNo attribute is also exposed as a user attribute under
            // SystemProperty.ComponentPartNumber.
            Assert.Equal("A-1", top.UserAttributes[SystemProperty.ComponentPartNumber].Value);

            var bolt = mcx.SourceCadFilePathToComponent["C:\\m\\bolt.sldprt"];
            Assert.Equal(new[] { "bolt-1", "bolt-2" }, top.Instances.Select(i => i.Name));
            Assert.Equal("1 0 0 0 0 1 0 0 0 0 1 0 5 0 0 1", top.Instances[0].TransformationMatrix);
            // An instance with no XForm gets XFormDefaultValue.
            Assert.Equal(McxDocument.XFormDefaultValue, top.Instances[1].TransformationMatrix);
            // Ref "bolt:_P_" resolves by name to the same bolt object, and the link is two-way
            // through Parents.
            Assert.Same(bolt, top.Instances[0].Child);
            Assert.Contains(top, bolt.Parents);
            Assert.Equal(Component.TranslationModeType.Synchronized, bolt.TranslationMode);

            // no TranslationMode: the default; no TargetRelativePath: no target
            var plate = mcx.SourceCadFilePathToComponent["C:\\m\\plate.sldprt"];
            Assert.Equal(Component.TranslationModeType.New, plate.TranslationMode);
            Assert.Null(plate.TargetCadFilePath);
            Assert.Contains(plate, top.ExternalReferences);

            // The simulation becomes its own component keyed by its SourceCADFileName, and the
            // part that owns it becomes its child.
            var study = mcx.SourceCadFilePathToComponent["C:\\m\\study.sim"];
            Assert.Equal(Component.ComponentType.ElSimulation, study.Type);
            Assert.Contains(bolt, study.Children);

            // Entries come in attribute order. First is the lost file's path from
            // $PdmComponentIncompletelyLoaded, then, for an empty $PdmFemMasterCadPart, a message
            // naming the component.
            Assert.Equal(new[] { "C:\\m\\lost.sldprt", "top: the master CAD part of the FEM is not found" }, mcx.ComponentIncompletelyLoaded.Keys);
        }

        [Fact]
        public void LoadMcxFailsOnAnInstanceOfNoComponent()
        {
            // Pointing one instance at "nut", a name with no component, makes loading throw
            // KeyNotFoundException.
            var xml = Mcx.Replace("Ref='bolt:_P_' UserName='bolt-2'", "Ref='nut:_P_' UserName='nut-1'");
            Assert.Throws<KeyNotFoundException>(() => Load(xml));
        }

        [Fact]
        public void WrittenMcxLoadsBack()
        {
            var doc = McxDocument.CreateMcxSkeleton("Creo Parametric7", "asm");
            var mapping = new OrderedDictionary
            {
                { "Creo", new List<PropertyMapping>
                    {
                        new PropertyMapping("Number", "PART_NO", PropertyMapping.OrientationType.TwoWay, PropertyMapping.FileType._3D),
                        new PropertyMapping("Title", "TITLE", PropertyMapping.OrientationType.CadToPdmOnly, PropertyMapping.FileType._3D),
                    }
                },
            };
            var keys = new OrderedDictionary { { "Creo", new List<string> { "Title", "Number" } } };
            Dictionary<string, string> written;
            // Number maps TwoWay to PART_NO and Title maps CadToPdmOnly to TITLE. The value list
            // follows the key order (Title, Number), so PART_NO gets "N-1", TITLE is not written,
            // and "Extra" is added directly. The child "prt" gets one instance.
            McxDocument.AddComponentToMcx(doc, mapping, Component.ComponentType.ElAssembly, "/m/asm.asm.3", true, keys, new List<string> { "T", "N-1" },
                new List<KeyValuePair<string, bool>> { new KeyValuePair<string, bool>("prt", false) },
                new List<List<Instance>> { new List<Instance> { new Instance("prt-1", "1 0 0 0 0 1 0 0 0 0 1 0 0 0 0 1", null, null) } },
                null, true, new Dictionary<string, string> { { "Extra", "x" } }, out written);
            // The simulation added second becomes TopComponentFilePath in the reloaded document,
            // as asserted below.
            McxDocument.AddSimulationToMcx(doc, null, "/m/asm.sim", false, null, null, out written);
            McxDocument.AddComponentToMcx(doc, null, Component.ComponentType.ElPart, "/m/prt.prt", false, null, null, null, null, null, false, null, out written);
            // The skeleton is given the same ENF target as the hand-written documents before it is
            // parsed.
            doc.DocumentElement.SetAttribute("TargetSystemName", "ENF");

            var mcx = Load(doc.OuterXml);

            Assert.Equal("/m/asm.sim", mcx.TopComponentFilePath);
            // The component is keyed by the file path without its ".3" revision suffix.
            var asm = mcx.SourceCadFilePathToComponent["/m/asm.asm"];
            Assert.Equal("N-1", asm.UserAttributes["PART_NO"].Value);
            Assert.False(asm.UserAttributes.ContainsKey("TITLE"));
            Assert.Equal("x", asm.UserAttributes["Extra"].Value);
            Assert.True(asm.Modified);
            Assert.Equal("prt-1", asm.Instances.Single().Name);
            Assert.Equal("prt", asm.Children.Single().ComponentName);
            // "Creo Parametric7" is stored as the system name without its version.
            Assert.Equal("Creo Parametric", asm.SourceSystemName);

            // through the data contract serializer: properties, user attributes and children stay
            mcx.ComponentList = mcx.SourceCadFilePathToComponent.Values.ToList();
            var serializer = new DataContractSerializer(typeof(McxDocument));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, mcx);
            // The stream is rewound so ReadObject starts at the beginning.
            stream.Position = 0;
            var copy = ((McxDocument)serializer.ReadObject(stream)).SourceCadFilePathToComponent["/m/asm.asm"];
            Assert.Equal("ElAssembly", copy.Properties["Type"]);
            Assert.Equal("N-1", copy.UserAttributes["PART_NO"].Value);
            Assert.Equal("prt", copy.Children.Single().ComponentName);
        }

        [Fact]
        public void MergeAddsTheOtherDocumentsComponents()
        {
            var first = Load(Mcx);
            var second = Load(
                "<Package SourceSystemName='SolidWorks2020' TargetSystemName='ENF' TopComponentName='bolt'><ComponentArray>" +
                "<Component Type='ElPart' Name='bolt' SourceCADFileName='C:\\m\\bolt.sldprt'><UserAttributeArray><UserAttribute><Name value='Size'/><Value Type='string' value='M5'/></UserAttribute></UserAttributeArray>" +
                "<InstanceArray><Instance Ref='washer:_P_' UserName='w'/></InstanceArray></Component>" +
                "<Component Type='ElPart' Name='washer' SourceCADFileName='C:\\m\\washer.sldprt'/></ComponentArray></Package>");

            // bolt exists in both documents. Merging keeps one component for its path, adds the
            // second document's Size attribute, and links washer as its child.
            first.Merge(second);

            var bolt = first.SourceCadFilePathToComponent["C:\\m\\bolt.sldprt"];
            Assert.Equal("M5", bolt.UserAttributes["Size"].Value);
            Assert.Same(first.SourceCadFilePathToComponent["C:\\m\\washer.sldprt"], bolt.Children.Single());
            Assert.Single(first.SourceCadFilePathToMultipleComponents["C:\\m\\bolt.sldprt"]);
        }

        [Fact]
        public void ProeVersionedFilesOfAFolder()
        {
            // Revisions 1 and 3 of box.prt plus the unrevised file, with boxy.prt.7 (another name)
            // and box.asm.9 (another extension) present to be ignored.
            foreach (var name in new[] { "box.prt.1", "box.prt.3", "box.prt", "boxy.prt.7", "box.asm.9" })
            {
                File.WriteAllText(Path.Combine(_dir, name), "");
            }
            var path = Path.Combine(_dir, "box.prt.1");
            int revision;

            // The latest revision here is 3, so the next generated path is revision 4. The
            // collection includes the unrevised file, and a name with no numeric suffix gives
            // revision -1.
            Assert.Equal(Path.Combine(_dir, "box.prt.3"), Component.FindLatestProeFile(path, out revision));
            Assert.Equal(3, revision);
            Assert.Equal(Path.Combine(_dir, "box.prt.4"), Component.GenerateNextRevisionNumberProeFilePath(path, out revision));
            Assert.Equal(4, revision);
            Assert.Equal(new[] { "box.prt", "box.prt.1", "box.prt.3" }, Component.CollectProeVersionedFile(path).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("box", Component.GetProeSpecName(path));
            Assert.Equal(Path.Combine(_dir, "box.prt"), Component.GetProeFilePathWithoutRevision(path));
            Assert.Equal(-1, Component.GetProeFileRevision("box.prt"));
        }

        [Theory]
        [InlineData(true, "SourceCADFileName", "EPFName", "SourceVersion", "EPFVersion")]
        [InlineData(false, "EPFName", "TargetRelativePath", "EPFVersion", "TargetVersion")]
        public void IncrementalDbWritesTheCviDatabase(bool isCapturer, string sourceColumn, string targetColumn, string sourceKey, string targetKey)
        {
            var messages = new List<string>();
            // The log callback collects messages. "/src" is stored as the source path of every
            // row.
            var db = new IncrementalDb(isCapturer, messages.Add, "/src");
            db.AddComponent("a.prt", "a.epf", true);
            db.AddComponent("b.prt", "b.epf", false);
            var path = Path.Combine(_dir, "cvi.db");

            db.Write(path);

            // The first call's true flag shows as "[m]" in the log message.
            Assert.Equal("Adding [m] component a.prt->a.epf", messages[0]);
            using (var conn = new SqliteConnection("Data Source=" + path))
            {
                conn.Open();
                var rows = Query(conn, "SELECT " + sourceColumn + ", " + targetColumn + ", SourceCADFilePath, ComponentType FROM ElCVISet ORDER BY ID");
                Assert.Equal(new[] { "a.prt|a.epf|/src|1", "b.prt|b.epf|/src|1" }, rows);
                rows = Query(conn, "SELECT s." + sourceColumn + ", c.Key, e.Value FROM ElCVIEntry e JOIN ElCVI c ON e.ElCVIID = c.ID JOIN ElCVISet s ON c.ElCVISetID = s.ID ORDER BY e.ID");
                // Entries come in insertion order: a's source key, a's target key, then b's source
                // key. The timestamps differ with the flag passed to AddComponent.
                Assert.Equal("a.prt|" + sourceKey + "|Thu Dec 31 15:00:00 1970 GMT", rows[0]);
                Assert.Equal("a.prt|" + targetKey + "|Tue Jun 03 22:50:00 " + (DateTime.Now.Year + 1) + " GMT", rows[1]);
                Assert.StartsWith("b.prt|" + sourceKey + "|Tue Jun 03", rows[2]);
                // A single ElDBVersion row records the schema version.
                Assert.Equal(new[] { "8|1|0" }, Query(conn, "SELECT Major, Minor, ReleaseNo FROM ElDBVersion"));
            }
        }

        /// <summary>
        /// Each row becomes one string of its columns joined by "|". Convert.ToString renders
        /// numbers as text and a DBNull as "", so rows compare as plain strings.
        /// </summary>
        private static List<string> Query(SqliteConnection conn, string sql)
        {
            var rows = new List<string>();
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Each case traces text to name and version, to El version, and back to the CAD version.
        /// For example "UnigraphicsNX12" gives "12.0", then "ug120", then "NX12".
        /// </summary>
        [Theory]
        [InlineData("UnigraphicsNX8", "Unigraphics", "8.0", "ug80", "NX8")]
        [InlineData("UnigraphicsNX12", "Unigraphics", "12.0", "ug120", "NX12")]
        [InlineData("UnigraphicsNX1847", "Unigraphics", "1847", "ug1847", "NX1847")]
        [InlineData("CATIAV5R28", "CATIAV5", "R28", "B28", "R28")]
        [InlineData("Creo Parametric7", "Creo Parametric", "Creo7.0", "creo70", "7")]
        [InlineData("Wildfire4", "Wildfire", "Wildfire4.0", "wildfire4", "4")]
        [InlineData("SolidWorks2020", "SolidWorks", "2020", "2020", "2020")]
        public void SourceSystemNameParsesAndMapsVersions(string text, string name, string version, string elVersion, string cadVersion)
        {
            var parsed = SourceSystemName.ParseSystemNameAndVersion(text);
            Assert.Equal(new[] { name, version, elVersion }, new[] { parsed.Name, parsed.Version, parsed.ElVersion });
            Assert.Equal(cadVersion, SourceSystemName.ElVersionToSystemCadVersion(name, elVersion));
            Assert.Equal(name, McxDocument.ConvertSourceSystemName(text));
        }

        [Fact]
        public void PropertyMappingDirectionsAndTargets()
        {
            // PdmToCadOnly goes to CAD but not to PDM, and the _2D file type matches drawings but
            // not parts. The two-argument constructor does not go to CAD and matches an assembly
            // given by type name.
            var toCad = new PropertyMapping("P", "C", PropertyMapping.OrientationType.PdmToCadOnly, PropertyMapping.FileType._2D);
            var fromConfig = new PropertyMapping("P", "Config");
            Assert.True(toCad.IsToCad);
            Assert.False(toCad.IsToPdm);
            Assert.True(toCad.IsMachingTargetType(Component.ComponentType.ElDrawing));
            Assert.False(toCad.IsMachingTargetType(Component.ComponentType.ElPart));
            Assert.False(fromConfig.IsToCad);
            Assert.True(fromConfig.IsMachingTargetType("ElAssembly"));
        }

        [Fact]
        public void AutoRemoveFileRemovesOnlyOnItsCondition()
        {
            var kept = Path.Combine(_dir, "kept", "a.txt");
            var removed = Path.Combine(_dir, "removed", "b.txt");
            foreach (var path in new[] { kept, removed })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "");
            }

            // With false the file is kept. With true the listed file and its now empty folder are
            // both removed, as the final assert shows.
            using (new AutoRemoveFile(kept, false)) { }
            using (new AutoRemoveFile(new List<string> { removed }, true)) { }

            Assert.True(File.Exists(kept));
            Assert.False(Directory.Exists(Path.GetDirectoryName(removed)));
        }
    }
}
