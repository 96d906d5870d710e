// A stand-in of the CAD host: the COM view of a database object, read through late binding.
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Interop.Common
{
    public interface IAcadObject
    {
        string Handle { get; }
    }

    internal class AcadObject : IAcadObject
    {
        private readonly ObjectId m_id;

        internal AcadObject(ObjectId id)
        {
            m_id = id;
        }

        /// <summary>
        /// The object's handle in hexadecimal; an object that no database holds has none.
        /// </summary>
        public string Handle
        {
            get
            {
                if (m_id.IsNull)
                    throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.NullObjectId);
                return string.Format("{0:X}", m_id.Handle);
            }
        }
    }
}
