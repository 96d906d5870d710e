using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyManagement;

namespace AecPropertyManagement.Tests.DatabaseServices
{
    /// <summary>
    /// A drawing type of the tests' own, with one property of its own and the ones it inherits.
    /// </summary>
    public class Wall : Geo
    {
        public double Height { get; set; }
    }

    /// <summary>
    /// A drawing type named as an Interop type, with the one interface that every drawing object has.
    /// </summary>
    public class InteropRecord : DBObject
    {
    }

    /// <summary>
    /// Hands out a new collection of its names on every read, for the comparison to dispose.
    /// </summary>
    public class Rack : DBObject
    {
        public string[] Names = new string[0];
        public readonly List<DisposableList> Handed = new List<DisposableList>();

        public DisposableList Items
        {
            get
            {
                DisposableList items = new DisposableList();
                items.AddRange(Names);
                Handed.Add(items);
                return items;
            }
        }
    }

    /// <summary>
    /// Holds its names in a plain list.
    /// </summary>
    public class Roster : DBObject
    {
        public List<string> Names { get; set; } = new List<string>();
    }

    public class DisposableList : List<string>, IDisposable
    {
        public bool Disposed;

        public void Dispose()
        {
            Disposed = true;
        }
    }

    /// <summary>
    /// Compares disposable collections, in place of the built-in collection provider.
    /// </summary>
    public class ItemsFactory : _GPropertyProviderFactory<DisposableCollectionPropertyProvider, DisposableList>
    {
        public ItemsFactory()
            : base(PropertyCollectionBehaviorType.Override)
        {
        }
    }
}
