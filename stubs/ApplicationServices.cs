// A stand-in of the CAD host: the application and its open documents.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }

    /// <summary>
    /// An open drawing, with a command line that reads from input and writes to output.
    /// </summary>
    public class Document
    {
        public Document(Database database, TextReader input, TextWriter output)
        {
            Database = database;
            Editor = new Editor(database, input, output);
        }

        public Database Database { get; }
        public Editor Editor { get; }
    }
}
