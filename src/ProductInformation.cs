using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// Facts about the host product that runs the add-in.
    /// </summary>
    internal class ProductInformation
    {
        /// <summary>
        /// The host's major version, read from the host assembly that holds Database.
        /// </summary>
        public static string AutoCADVersion
        {
            get { return typeof(Database).Assembly.GetName().Version.Major.ToString(); }
        }
    }
}
