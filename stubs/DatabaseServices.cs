// A stand-in of the CAD host: a drawing database that holds objects under handles, with a block
// table, a model space and transactions that open the objects.
using System.Collections;
using System.Globalization;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Names one object of one database by its handle. The default value is the null id.
    /// </summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        private readonly Database m_database;
        private readonly long m_handle;

        internal ObjectId(Database database, long handle)
        {
            m_database = database;
            m_handle = handle;
        }

        public static ObjectId Null
        {
            get { return new ObjectId(); }
        }

        public bool IsNull
        {
            get { return m_database == null; }
        }

        public Database Database
        {
            get { return m_database; }
        }

        public RXClass ObjectClass
        {
            get { return new RXClass(m_database.getObject(this).GetType()); }
        }

        internal long Handle
        {
            get { return m_handle; }
        }

        public bool Equals(ObjectId other)
        {
            return m_database == other.m_database && m_handle == other.m_handle;
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && Equals((ObjectId)obj);
        }

        public override int GetHashCode()
        {
            return m_handle.GetHashCode();
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return string.Format("({0:X})", m_handle);
        }
    }

    public class ObjectIdCollection : IEnumerable
    {
        private readonly List<ObjectId> m_ids = new List<ObjectId>();

        public void Add(ObjectId id)
        {
            m_ids.Add(id);
        }

        public IEnumerator GetEnumerator()
        {
            return m_ids.GetEnumerator();
        }
    }

    public enum OpenMode
    {
        ForRead,
        ForWrite,
    }

    /// <summary>
    /// An object that a database holds.
    /// </summary>
    public class DBObject : RXObject
    {
        internal ObjectId m_id;

        /// <summary>
        /// The object as the host's COM interface shows it.
        /// </summary>
        public IAcadObject AcadObject
        {
            get { return new AcadObject(m_id); }
        }
    }

    internal class BlockTable : DBObject
    {
        internal ObjectId ModelSpaceId;
    }

    /// <summary>
    /// A block such as model space: it enumerates the ids of the entities it holds.
    /// </summary>
    public class BlockTableRecord : DBObject, IEnumerable
    {
        private readonly List<ObjectId> m_entities = new List<ObjectId>();

        public ObjectId AppendEntity(DBObject entity)
        {
            ObjectId id = m_id.Database.AddDBObject(entity);
            m_entities.Add(id);
            return id;
        }

        public IEnumerator GetEnumerator()
        {
            return m_entities.GetEnumerator();
        }
    }

    /// <summary>
    /// A drawing: its objects under their handles, the block table and model space.
    /// </summary>
    public class Database
    {
        private readonly Dictionary<long, DBObject> m_objects = new Dictionary<long, DBObject>();
        private long m_nextHandle = 1;

        public Database()
        {
            TransactionManager = new TransactionManager(this);
            BlockTable blockTable = new BlockTable();
            BlockTableId = AddDBObject(blockTable);
            blockTable.ModelSpaceId = AddDBObject(new BlockTableRecord());
        }

        public TransactionManager TransactionManager { get; }

        public ObjectId BlockTableId { get; }

        /// <summary>
        /// Adds an object under the next free handle.
        /// </summary>
        public ObjectId AddDBObject(DBObject obj)
        {
            obj.m_id = new ObjectId(this, m_nextHandle++);
            m_objects.Add(obj.m_id.Handle, obj);
            return obj.m_id;
        }

        internal DBObject getObject(ObjectId id)
        {
            return m_objects[id.Handle];
        }

        /// <summary>
        /// Finds the id of the object under a hexadecimal handle.
        /// </summary>
        internal bool tryGetObjectId(string handle, out ObjectId id)
        {
            long value;
            id = ObjectId.Null;
            if (!long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) || !m_objects.ContainsKey(value))
                return false;
            id = new ObjectId(this, value);
            return true;
        }
    }

    public class TransactionManager
    {
        private readonly Database m_database;
        private int m_activeTransactions;

        internal TransactionManager(Database database)
        {
            m_database = database;
        }

        public Transaction StartTransaction()
        {
            m_activeTransactions++;
            return new Transaction(this);
        }

        /// <summary>
        /// Opens an object of this manager's database within the active transactions.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NullObjectId);
            if (id.Database != m_database)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.WrongDatabase);
            if (m_activeTransactions == 0)
                throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return m_database.getObject(id);
        }

        internal void endTransaction()
        {
            m_activeTransactions--;
        }
    }

    /// <summary>
    /// Ends once, by Commit, Abort or Dispose, whichever comes first.
    /// </summary>
    public class Transaction : IDisposable
    {
        private TransactionManager m_manager;

        internal Transaction(TransactionManager manager)
        {
            m_manager = manager;
        }

        public void Commit()
        {
            end();
        }

        public void Abort()
        {
            end();
        }

        public void Dispose()
        {
            end();
        }

        private void end()
        {
            if (m_manager != null)
                m_manager.endTransaction();
            m_manager = null;
        }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db)
        {
            return ((BlockTable)db.getObject(db.BlockTableId)).ModelSpaceId;
        }
    }
}
