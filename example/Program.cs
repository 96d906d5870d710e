// The host's part: opens a small stand-in drawing, loads the add-in as the host does, and runs the
// commands typed on standard input, one a line; a command's prompts read the lines after it.
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyManagement;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;

public static class Program
{
    public static void Main()
    {
        Database db = openDrawing();
        // Wiring the document to the console streams makes each Editor prompt read the next typed
        // line, so a command's answers follow it on standard input.
        Application.DocumentManager.MdiActiveDocument = new Document(db, Console.In, Console.Out);

        AecObjCompareTest addIn = new AecObjCompareTest();
        // Initialize runs before the command table is built, and Terminate runs after input ends,
        // so the add-in's setup spans the whole session.
        addIn.Initialize();

        // Command names match in any letter case; a later method with the same global name
        // replaces an earlier one.
        Dictionary<string, Action> commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);
        foreach (MethodInfo method in typeof(AecObjCompareTest).GetMethods())
        {
            CommandMethodAttribute command = method.GetCustomAttribute<CommandMethodAttribute>();
            // Each lambda captures its own method variable, because a foreach variable is fresh on
            // each pass, so every entry invokes the right command.
            if (command != null)
                commands[command.GlobalName] = () => method.Invoke(addIn, null);
        }
        // The host's own use of the property API.
        commands["Properties"] = showProperties;
        // Any add-in command named Properties has already been replaced by the host's own.
        Console.WriteLine("Commands: {0}", string.Join(", ", commands.Keys));

        Console.Write("Command: ");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Action run;
            // A blank line is skipped without a new prompt, because the continue jumps past the
            // prompt at the end of the loop.
            if (line.Trim().Length == 0)
                continue;
            if (commands.TryGetValue(line.Trim(), out run))
            {
                // As the host does, a command that fails is reported and the session goes on.
                try
                {
                    run();
                }
                catch (System.Exception ex)
                {
                    // Commands run through MethodInfo.Invoke come back wrapped in
                    // TargetInvocationException, so the inner message is the command's own;
                    // showProperties is called directly and reports its own exception.
                    Console.Write("Command failed: {0}", (ex.InnerException ?? ex).Message);
                }
            }
            else
                Console.Write("Unknown command \"{0}\".", line.Trim());
            // The leading newline ends any output a command left without one.
            Console.Write("\nCommand: ");
        }
        addIn.Terminate();
        Console.WriteLine();
    }

    /// <summary>
    /// Two Geo objects that agree in some properties and differ in others, a mask block
    /// definition, and the style that the Geo objects point to.
    /// </summary>
    private static Database openDrawing()
    {
        Database db = new Database();
        // The style goes into the database first, so both Geo objects can hold its id.
        ObjectId styleId = db.AddDBObject(new DictionaryRecord { Name = "Standard", Description = "Standard Geo style" });
        Geo first = new Geo { Length = 2.5, Description = "Anchor", Shape = GeoShape.Box, StyleId = styleId, Location = new Point3d(0, 0, 0) };
        first.Classifications.Add("Structural");
        Geo second = new Geo { Length = 4.0, Description = "Anchor", Shape = GeoShape.Cylinder, StyleId = styleId, Location = new Point3d(5, 0, 0) };
        second.Classifications.Add("Structural");
        second.Classifications.Add("Temporary");

        // The style id leads the list, and the three appended entities follow in the order they
        // are printed.
        List<ObjectId> ids = new List<ObjectId> { styleId };
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            // Model space is opened for write inside the transaction, and only the commit keeps
            // the appended objects.
            BlockTableRecord modelSpace = (BlockTableRecord)db.TransactionManager.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
            ids.Add(modelSpace.AppendEntity(first));
            ids.Add(modelSpace.AppendEntity(second));
            ids.Add(modelSpace.AppendEntity(new MaskBlockDefinition { Name = "Mask", Description = "Mask block" }));
            trans.Commit();
        }

        Console.WriteLine("Drawing objects (type the handle where a command asks for an object):");
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            foreach (ObjectId id in ids)
                Console.WriteLine("  {0} {1}", id, db.TransactionManager.GetObject(id, OpenMode.ForRead).GetType().Name);
        }
        return db;
    }

    /// <summary>
    /// Picks two objects and prints each property with both values, nested providers indented
    /// under their property, then whether the two objects are equivalent.
    /// </summary>
    private static void showProperties()
    {
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        // The check comes before any prompt, so a missing environment costs the user no picks.
        if (!PropertyManager.isEnvironmentInitialized())
        {
            ed.WriteMessage("The property environment is not in place.");
            return;
        }
        // SingleOnly limits each prompt to one pick; the same options serve both prompts, with
        // only the message changed.
        PromptSelectionOptions pso = new PromptSelectionOptions { SingleOnly = true, MessageForAdding = "First object: " };
        PromptSelectionResult first = ed.GetSelection(pso);
        if (first.Status != PromptStatus.OK)
            return;
        pso.MessageForAdding = "Second object: ";
        PromptSelectionResult second = ed.GetSelection(pso);
        if (second.Status != PromptStatus.OK)
            return;

        // Only the first id of each selection is used, and collectProperties must run before the
        // descriptors and the equivalence check are read.
        AutocadPropertyProvider provider = new PropertyManager().getProperties(first.Value.GetObjectIds()[0], second.Value.GetObjectIds()[0]);
        provider.collectProperties();
        ed.WriteMessage("\n{0}\n", provider.DisplayName);
        writeProperties(ed, provider, "  ");
        ed.WriteMessage("Equivalent: {0}", provider.arePropertiesEquivalent() ? "yes" : "no");
    }

    private static void writeProperties(Editor ed, IPropertyProvider provider, string indent)
    {
        foreach (IPropertyDescriptor propDesc in provider.PropertyDescriptors)
        {
            // Only side 0's value decides whether to recurse, so a nested provider on that side is
            // printed as an indented block, two more spaces per level.
            object value = provider.objectPropertiesAt(0).getValue(propDesc);
            if (value is IPropertyProvider)
            {
                ed.WriteMessage("{0}{1}:\n", indent, propDesc.DisplayName);
                writeProperties(ed, (IPropertyProvider)value, indent + "  ");
            }
            else
            {
                // Otherwise both sides are printed on one line, side 0 before the bar and side 1
                // after it.
                ed.WriteMessage("{0}{1}: {2} | {3}\n", indent, propDesc.DisplayName, value,
                    provider.objectPropertiesAt(1).getValue(propDesc));
            }
        }
    }
}
