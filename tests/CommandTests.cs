/*
 * Runs the add-in's commands against a test drawing and checks their echoed output and the files
 * they write: Report and ReportByAssembly store class and enumeration descriptors per type,
 * Compare prints one line per compared property, ReverseReport writes a validator and reverse
 * descriptors, GeneratePropertyXLS writes a tab-separated table, and the performance command
 * prints two timings. Tests that check writing delete the target file first, so its existence
 * afterwards shows the command wrote it.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyManagement;
using AecPropertyManagement.Tests.DatabaseServices;

namespace AecPropertyManagement.Tests
{
    public class CommandTests
    {
        [Fact]
        public void ReportDocumentsEveryTypeOfThePickedObjectsAssembly()
        {
            Drawing drawing = new Drawing();
            string storage = PropertyUtilities.getStorageName(typeof(Geo));
            File.Delete(storage);

            string output = drawing.Run("Report", drawing.FirstId);

            Assert.Contains("Documenting Geo...\n", output);
            // Types outside an accepted namespace, and types refused for a given namespace, are
            // skipped with a reason instead of being documented.
            Assert.Contains("Skipping Editor - invalid namespace\n", output);
            Assert.Contains("Skipping Point3d - not allowed for namespace Geometry\n", output);
            ClassDescriptor stored = ClassDescriptor.read(typeof(Geo));
            // Stored property names, like the enumeration items below, come back in alphabetical
            // order.
            Assert.Equal(new[] { "Classifications", "Description", "Length", "Location", "Locked", "Shape", "StyleId" },
                stored.LocalizableProperties.Cast<PropertyDescriptor>().Select(property => property.Name));
            // The class validator keeps the COM object of every database object out.
            Assert.Empty(stored.DefaultProperties);
            Assert.Equal(new[] { "Box", "Cylinder", "Sphere" },
                EnumerationDescriptor.read(typeof(GeoShape)).Enumerations.Cast<EnumerationItemDescriptor>().Select(item => item.Name));
        }

        [Fact]
        public void CompareWritesALinePerComparedPropertyOfTwoObjects()
        {
            Drawing drawing = Drawing.Reported();

            // Prompts are echoed without line breaks, so the first property line follows them
            // directly; Shape, Classifications and Location produce no line in the expected
            // output.
            string output = drawing.Run("Compare", drawing.FirstId, drawing.SecondId);

            // The style that StyleId names is compared before the StyleId line itself.
            Assert.Equal("First object: Second object: Geo: Description: same.\nGeo: Length: different.\nGeo: Locked: same.\n"
                + "DictionaryRecord: Description: same.\nDictionaryRecord: Name: same.\nGeo: StyleId: same.\n", output);
        }

        [Fact]
        public void CompareListsOwnPropertiesFirstAndSkipsOtherTypesAndEmptyPicks()
        {
            Drawing drawing = Drawing.Reported();
            // Description is null on both walls, and the expected output reports that line as an
            // exception.
            Wall first = new Wall { Height = 3, Length = 1, Description = null };
            Wall second = new Wall { Height = 3, Length = 2, Description = null };
            var firstId = drawing.Database.AddDBObject(first);
            var secondId = drawing.Database.AddDBObject(second);
            drawing.Run("Report", firstId);

            // Walls without a style: opening the null style ids fails, and the failure is echoed.
            Assert.Equal("First object: Second object: Wall: Height: same.\nWall: Description: exception.\nWall: Length: different.\nWall: Locked: same.\n"
                + "NullObjectIdWall: StyleId: same.\n",
                drawing.Run("Compare", firstId, secondId));
            // A Geo against a mask of another type prints only the prompts, and an empty pick ends
            // after the first prompt.
            Assert.Equal("First object: Second object: ", drawing.Run("Compare", drawing.FirstId, drawing.MaskId));
            Assert.Equal("First object: ", drawing.Run("Compare", ""));
        }

        [Fact]
        public void ReportByAssemblyDocumentsTheTypedAssembly()
        {
            Drawing drawing = new Drawing();
            string storage = PropertyUtilities.getStorageName(typeof(DictionaryRecord));
            File.Delete(storage);

            // The assembly path is read as typed input; with no input the command reports invalid
            // input.
            string output = drawing.Run("ReportByAssembly", Path.Combine(Drawing.AddInFolder, "acdbmgd.dll"));

            Assert.Contains("Documenting DictionaryRecord...\n", output);
            Assert.True(File.Exists(storage));
            Assert.Equal("Enter full path and assembly name: Invalid input", drawing.Run("ReportByAssembly"));

            // An Interop type with a single interface is documented like the others.
            string interop = PropertyUtilities.getStorageName(typeof(InteropRecord));
            File.Delete(interop);
            drawing.Run("ReportByAssembly", typeof(InteropRecord).Assembly.Location);
            Assert.True(File.Exists(interop));
        }

        [Fact]
        public void ReverseReportWritesTheValidatorAndAReverseDescriptorPerType()
        {
            Drawing drawing = new Drawing();
            string folder = Path.Combine(Drawing.AddInFolder, "Reverse_Properties");
            string validator = Path.Combine(folder, "AecClassValidator.xml");
            string geo = Path.Combine(folder, "Autodesk.Aec.DatabaseServices.Geo.reverse.xml");
            File.Delete(validator);
            File.Delete(geo);
            try
            {
                Assert.StartsWith("First object: Select objects: Reverse Documenting assembly", drawing.Run("ReverseReport", drawing.FirstId));
                Assert.True(File.Exists(validator));
                Assert.True(File.Exists(geo));
                Assert.True(File.Exists(Path.Combine(folder, "Autodesk.Aec.DatabaseServices.GeoShape.reverse.xml")));
            }
            finally
            {
                // Writing the validator replaced the shared exclusion list; the stored one is read again.
                ClassValidator restored = null;
                ClassValidator.initialize(ref restored);
            }
        }

        [Fact]
        public void GeneratePropertyXlsWritesATableOfTheStoredDescriptors()
        {
            Drawing drawing = Drawing.Reported();
            // The command writes to this fixed path on drive C, so the test needs write access
            // there.
            string table = @"C:\GeneratePropertyXLS.txt";
            File.Delete(table);

            drawing.Run("GeneratePropertyXLS");

            string[] rows = File.ReadAllLines(table);
            Assert.StartsWith("Type\tFullClass\tLocalText\tResourceDll\tResourceId\tProperty\t", rows[0]);
            // The asterisk prefix in the LocalText columns matches the display names the provider
            // tests expect.
            Assert.Contains("Class\tAutodesk.Aec.DatabaseServices.Geo\t*Geo\t\t0\tLength\t**Length\t*Length\t\t0\tInclude\tLength\tSystem.Double\tLength\tTrue", rows);
            Assert.Contains("Enum\tAutodesk.Aec.DatabaseServices.GeoShape\t*GeoShape\t\t\tBox\t*Box\t*Box\t*Box", rows);
        }

        [Fact]
        public void PerformanceTuneDrawingCompareWalksModelSpaceBothWays()
        {
            Drawing drawing = new Drawing();

            // The output is a line break, then old and new timings in milliseconds separated by a
            // tab; only the shape is checked, not the values.
            Assert.Matches(@"^\nMilliseconds: Old [0-9.]+ \tNew [0-9.]+$", drawing.Run("PerformanceTuneDrawingCompare"));
        }
    }
}
