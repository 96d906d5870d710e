// A stand-in of the CAD host: its command line, on a text reader and writer. A picked object is
// typed as its hexadecimal handle.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        OK,
        Cancel,
        Error,
    }

    public class PromptSelectionOptions
    {
        public bool SingleOnly { get; set; }
        public string MessageForAdding { get; set; }
    }

    public class SelectionSet
    {
        private readonly ObjectId[] m_ids;

        internal SelectionSet(ObjectId[] ids)
        {
            m_ids = ids;
        }

        public ObjectId[] GetObjectIds()
        {
            return (ObjectId[])m_ids.Clone();
        }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class PromptStringOptions
    {
        public PromptStringOptions(string message)
        {
            Message = message;
        }

        public string Message { get; }
        public bool AllowSpaces { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class Editor
    {
        private readonly Database m_database;
        private readonly TextReader m_input;
        private readonly TextWriter m_output;

        internal Editor(Database database, TextReader input, TextWriter output)
        {
            m_database = database;
            m_input = input;
            m_output = output;
        }

        /// <summary>
        /// Writes the message as it is, or formatted with the arguments when there are any.
        /// </summary>
        public void WriteMessage(string message, params object[] parameter)
        {
            m_output.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>
        /// Reads the handle of one object. The end of input cancels; an empty or unknown handle is an error.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            m_output.Write(options.MessageForAdding ?? "Select objects: ");
            string line = m_input.ReadLine();
            if (line == null)
                return new PromptSelectionResult(PromptStatus.Cancel, null);
            ObjectId id;
            if (!m_database.tryGetObjectId(line.Trim(), out id))
                return new PromptSelectionResult(PromptStatus.Error, null);
            return new PromptSelectionResult(PromptStatus.OK, new SelectionSet(new ObjectId[] { id }));
        }

        /// <summary>
        /// Reads a line, cut at its first space where spaces are not allowed. The end of input cancels.
        /// </summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            m_output.Write(options.Message);
            string line = m_input.ReadLine();
            if (line == null)
                return new PromptResult(PromptStatus.Cancel, null);
            if (!options.AllowSpaces && line.IndexOf(' ') >= 0)
                line = line.Substring(0, line.IndexOf(' '));
            return new PromptResult(PromptStatus.OK, line);
        }
    }
}
