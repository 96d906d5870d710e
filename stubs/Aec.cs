// A stand-in of the CAD host: its architectural id wrapper and the few drawing object types that
// the add-in names, each with plain properties to compare.
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.DatabaseServices
{
    /// <summary>
    /// Wraps a database id; two wrappers of the same id are equal.
    /// </summary>
    public class ObjectId
    {
        public ObjectId()
            : this(Autodesk.AutoCAD.DatabaseServices.ObjectId.Null)
        {
        }

        public ObjectId(Autodesk.AutoCAD.DatabaseServices.ObjectId id)
        {
            Id = id;
        }

        public Autodesk.AutoCAD.DatabaseServices.ObjectId Id { get; }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && ((ObjectId)obj).Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }

    public enum GeoShape
    {
        Box,
        Cylinder,
        Sphere,
    }

    /// <summary>
    /// A placed object with one property of each kind that a comparison tells apart.
    /// </summary>
    public class Geo : DBObject
    {
        public double Length { get; set; }
        public string Description { get; set; } = string.Empty;
        public bool Locked { get; set; }
        public GeoShape Shape { get; set; }
        public Autodesk.AutoCAD.DatabaseServices.ObjectId StyleId { get; set; }
        public Point3d Location { get; set; }
        public ClassificationCollection Classifications { get; } = new ClassificationCollection();
    }

    /// <summary>
    /// A named record of a dictionary, such as a style.
    /// </summary>
    public class DictionaryRecord : DBObject
    {
        public string Name { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }

    public class MaskBlockDefinition : DictionaryRecord
    {
    }

    public class MultiViewBlockDefinition : DictionaryRecord
    {
    }

    /// <summary>
    /// The names of the classifications that an object carries.
    /// </summary>
    public class ClassificationCollection : RXObject, IEnumerable
    {
        private readonly List<string> m_classifications = new List<string>();

        public int Count
        {
            get { return m_classifications.Count; }
        }

        public void Add(string classification)
        {
            m_classifications.Add(classification);
        }

        public IEnumerator GetEnumerator()
        {
            return m_classifications.GetEnumerator();
        }
    }
}
