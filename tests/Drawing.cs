using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyManagement;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AecPropertyManagement.Tests;

/// <summary>
/// A stand-in drawing as the example opens it: two Geo objects that agree in some properties and
/// differ in others, their style, and a mask block definition. Commands run on it through the
/// add-in as the example joins it, with typed input, and give back what they wrote.
/// </summary>
internal class Drawing
{
    public readonly Database Database = new Database();
    public readonly Geo First;
    public readonly Geo Second;
    public readonly ObjectId StyleId;
    public readonly ObjectId FirstId;
    public readonly ObjectId SecondId;
    public readonly ObjectId MaskId;

    private static bool s_reported;

    public Drawing()
    {
        StyleId = Database.AddDBObject(new DictionaryRecord { Name = "Standard", Description = "Standard Geo style" });
        First = new Geo { Length = 2.5, Description = "Anchor", Shape = GeoShape.Box, StyleId = StyleId, Location = new Point3d(0, 0, 0) };
        First.Classifications.Add("Structural");
        Second = new Geo { Length = 4.0, Description = "Anchor", Shape = GeoShape.Cylinder, StyleId = StyleId, Location = new Point3d(5, 0, 0) };
        Second.Classifications.Add("Structural");
        Second.Classifications.Add("Temporary");
        using (Transaction trans = Database.TransactionManager.StartTransaction())
        {
            BlockTableRecord modelSpace = (BlockTableRecord)Database.TransactionManager.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Database), OpenMode.ForWrite);
            FirstId = modelSpace.AppendEntity(First);
            SecondId = modelSpace.AppendEntity(Second);
            MaskId = modelSpace.AppendEntity(new MaskBlockDefinition { Name = "Mask", Description = "Mask block" });
        }
    }

    public static string AddInFolder => Path.GetDirectoryName(typeof(AecObjCompareTest).Assembly.Location);

    /// <summary>
    /// A drawing whose assembly has been documented by Report, with the caches emptied.
    /// </summary>
    public static Drawing Reported()
    {
        Drawing drawing = new Drawing();
        if (!s_reported)
            drawing.Run("Report", drawing.FirstId);
        s_reported = true;
        CacheManager.clearAll();
        return drawing;
    }

    /// <summary>
    /// Runs the command of that name, answering its prompts with the lines given (an id is typed
    /// as its handle), and returns what it wrote.
    /// </summary>
    public string Run(string commandName, params object[] input)
    {
        StringWriter output = new StringWriter();
        string typed = string.Concat(input.Select(line => (line is ObjectId ? line.ToString().Trim('(', ')') : line) + "\n"));
        Application.DocumentManager.MdiActiveDocument = new Document(Database, new StringReader(typed), output);
        MethodInfo command = typeof(AecObjCompareTest).GetMethods().Single(method =>
            string.Equals(method.GetCustomAttribute<CommandMethodAttribute>()?.GlobalName, commandName, StringComparison.OrdinalIgnoreCase));
        command.Invoke(new AecObjCompareTest(), null);
        return output.ToString();
    }
}
