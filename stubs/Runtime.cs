// A stand-in of the CAD host: the runtime part of its managed API that the add-in uses.
using System.Globalization;

namespace Autodesk.AutoCAD.Runtime
{
    /// <summary>
    /// What the host calls on an add-in when it loads it and when it shuts down.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    public enum CommandFlags
    {
        Modal = 0,
    }

    /// <summary>
    /// Marks a method as a typed command; the host finds it by its global name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    /// <summary>
    /// The root of the host's classes. An object opened through a transaction belongs to the
    /// transaction, so disposing it leaves it usable.
    /// </summary>
    public class RXObject : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// The run-time class of a database object.
    /// </summary>
    public class RXClass
    {
        private readonly Type m_type;

        internal RXClass(Type type)
        {
            m_type = type;
        }

        /// <summary>
        /// Makes a new, empty object of this class.
        /// </summary>
        public RXObject Create()
        {
            return (RXObject)Activator.CreateInstance(m_type);
        }
    }

    public enum ErrorStatus
    {
        NullObjectId,
        WrongDatabase,
        NoActiveTransactions,
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus)
            : base(errorStatus.ToString())
        {
        }
    }

    public static class SystemObjects
    {
        public static DynamicLinker DynamicLinker { get; } = new DynamicLinker();
    }

    public class DynamicLinker
    {
        /// <summary>
        /// The language of the installed product; this stand-in is an English (United States) product.
        /// </summary>
        public int ProductLcid
        {
            get { return new CultureInfo("en-US").LCID; }
        }
    }
}
