/*
 * Tests the parts that providers are built from: generic factories that build a provider only for
 * their own object type, a simple provider that reads a Geo's handle through its COM object, the
 * generic provider's equivalence test, COM and vertex descriptors, and a collection provider that
 * must dispose the collections it is handed. Small helper types supply a tolerant == operator,
 * polygons read by count, by enumeration or until the getter fails, and a drawing object whose
 * entries are ids.
 */
using System.Collections;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyManagement;
using AecPropertyManagement.Tests.DatabaseServices;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;

namespace AecPropertyManagement.Tests;

/// <summary>
/// Declares no members, so the base factory's type test applies; the first test expects it to build
/// for a DictionaryRecord but to refuse a MaskBlockDefinition.
/// </summary>
public class RecordFactory : _GPropertyProviderFactory<_GGenericPropertyProvider<DictionaryRecord>, DictionaryRecord>
{
}

public class RecordFamilyFactory : _GPropertyProviderFactory<_GGenericPropertyProvider<DictionaryRecord>, DictionaryRecord>
{
    /// <summary>
    /// Passing true to the two-argument isValid is what the test relies on for this factory to
    /// accept a MaskBlockDefinition that RecordFactory refuses.
    /// </summary>
    protected override bool isValid(object obj)
    {
        return isValid(obj, true);
    }
}

/// <summary>
/// Names a provider type that has no public (object, object, parent) constructor.
/// </summary>
public class UnbuildableFactory : _GPropertyProviderFactory<GenericPropertyProvider, DictionaryRecord>
{
}

/// <summary>
/// Its == allows a small tolerance; Equals stays the reference test.
/// </summary>
public class Measure
{
    public double Value;

    /// <summary>
    /// Two measures count as equal when their values differ by less than 0.01, so 1 and 1.001 are
    /// equal while 1 and 2 are not; the generic provider test expects this operator to be used
    /// before Equals.
    /// </summary>
    public static bool operator ==(Measure a, Measure b)
    {
        return Math.Abs(a.Value - b.Value) < 0.01;
    }

    public static bool operator !=(Measure a, Measure b)
    {
        return !(a == b);
    }
}

public class Polygon
{
    public Point3d[] Points = new Point3d[0];

    public int NumberOfVertices
    {
        get { return Points.Length; }
    }

    public Point3d VertexAt(int index)
    {
        return Points[index];
    }

    public IEnumerator<Point3d> GetEnumerator()
    {
        return ((IEnumerable<Point3d>)Points).GetEnumerator();
    }
}

/// <summary>
/// Vertices without a count, by a short index.
/// </summary>
public class ShortPolygon
{
    public Point3d[] Points = new Point3d[0];

    /// <summary>
    /// An index past the end throws IndexOutOfRangeException from the array; the short-index
    /// descriptor is expected to stop there and still return all three points.
    /// </summary>
    public Point3d VertexAt(short index)
    {
        return Points[index];
    }
}

/// <summary>
/// A drawing object whose entries are the ids of other drawing objects.
/// </summary>
public class VertexList : DBObject
{
    /// <summary>
    /// Holds ids rather than objects; the two-type enumerating descriptor is expected to open each
    /// one and keep only those that are Vertex.
    /// </summary>
    public List<ObjectId> Entries = new List<ObjectId>();

    public IEnumerator GetEnumerator()
    {
        return Entries.GetEnumerator();
    }
}

public class Vertex : DBObject
{
    public Point3d Position { get; set; }
}

public class BuildingBlockTests
{
    private readonly Drawing m_drawing = Drawing.Reported();

    [Fact]
    public void FactoryCreatesProvidersForItsExactTypeOrForSubclassesTooWhenAsked()
    {
        DictionaryRecord record = new DictionaryRecord();
        MaskBlockDefinition mask = new MaskBlockDefinition();

        Assert.IsType<_GGenericPropertyProvider<DictionaryRecord>>(new RecordFactory().createProvider(record, null, null));
        // A MaskBlockDefinition is refused by the exact-type factory, and a null object gets no
        // provider either.
        Assert.Null(new RecordFactory().createProvider(mask, mask, null));
        Assert.Null(new RecordFactory().createProvider(null, null, null));
        Assert.IsType<_GGenericPropertyProvider<DictionaryRecord>>(new RecordFamilyFactory().createProvider(mask, null, null));
        // The factory's provider type lacks the (object, object, parent) constructor, so null
        // comes back instead of an exception.
        Assert.Null(new UnbuildableFactory().createProvider(record, record, new GenericPropertyProvider(record, record)));

        Assert.True(new GeoHandleProvider().supportsType(typeof(Geo)));
        Assert.True(new GeoHandleProvider().supportsType(typeof(Wall)));
        // The parameterless constructor also supports derived types such as Wall; a provider built
        // for a pair does not.
        Assert.False(new GeoHandleProvider(null, null, null).supportsType(typeof(Wall)));
    }

    [Fact]
    public void SimpleProviderReadsObjectsAndIdsThroughTransactions()
    {
        // The same provider is built once over ids and once over opened objects; both must yield
        // the same handles.
        GeoHandleProvider onIds = new GeoHandleProvider(m_drawing.FirstId, m_drawing.SecondId, null);
        GeoHandleProvider onObjects = new GeoHandleProvider(m_drawing.First, m_drawing.Second, null);

        Assert.True(onIds.collectProperties());
        Assert.True(onObjects.collectProperties());

        foreach (GeoHandleProvider provider in new[] { onIds, onObjects })
        {
            IPropertyDescriptor handle = (IPropertyDescriptor)provider.PropertyDescriptors[0];
            Assert.Equal("Handles", provider.DisplayName);
            // The formatted handle lacks the parentheses that ObjectId.ToString puts around it, so
            // they are added before comparing.
            Assert.Equal(m_drawing.FirstId.ToString(), "(" + provider.objectPropertiesAt(0).getFormattedValue(handle) + ")");
            Assert.Equal(m_drawing.SecondId.ToString(), "(" + provider.objectPropertiesAt(1).getFormattedValue(handle) + ")");
            Assert.False(provider.arePropertiesEquivalent());
        }
        Assert.True(new GeoHandleProvider(m_drawing.FirstId, m_drawing.FirstId, null).arePropertiesEquivalent());
        // A null id on the second side is enough to make the pair differ.
        Assert.False(new GeoHandleProvider(m_drawing.FirstId, ObjectId.Null, null).arePropertiesEquivalent());

        // With null objects disallowed, a missing side collects nothing and two missing sides are equivalent.
        Assert.False(new GeoHandleProvider(m_drawing.First, null, null) { AllowNullObjects = false }.collectProperties());
        Assert.True(new GeoHandleProvider(null, null, null) { AllowNullObjects = false }.arePropertiesEquivalent());
    }

    [Fact]
    public void GenericProviderComparesWithEqualityOperatorFirstThenEquals()
    {
        // The Measure pair is equivalent only through the tolerant ==, since the two objects are
        // distinct and Equals is the reference test.
        Assert.True(new _GGenericPropertyProvider<Measure>(new Measure { Value = 1 }, new Measure { Value = 1.001 }, null).arePropertiesEquivalent());
        Assert.False(new _GGenericPropertyProvider<Measure>(new Measure { Value = 1 }, new Measure { Value = 2 }, null).arePropertiesEquivalent());
        Assert.True(new _GGenericPropertyProvider<Point3d>(new Point3d(1, 2, 3), new Point3d(1, 2, 3), null).arePropertiesEquivalent());
        Assert.False(new _GGenericPropertyProvider<Point3d>(new Point3d(1, 2, 3), new Point3d(1, 2, 4), null).arePropertiesEquivalent());
        Assert.False(new _GGenericPropertyProvider<Point3d>(new Point3d(1, 2, 3), null, null).arePropertiesEquivalent());
        // Strings are not Point3d, so two equal strings still fail the typed comparison, while two
        // nulls count as equivalent.
        Assert.False(new _GGenericPropertyProvider<Point3d>("text", "text", null).arePropertiesEquivalent());
        Assert.True(new _GGenericPropertyProvider<Point3d>(null, null, null).arePropertiesEquivalent());
    }

    [Fact]
    public void ComDescriptorReadsTheComObjectOfItsTypeAndCanIgnoreFailures()
    {
        // Three descriptors over COM properties: a plain one, one told by the extra true to ignore
        // failures, and one naming a property the COM object is expected not to have.
        _GCOMPropertyDescriptor<Geo, IAcadObject> handle = new _GCOMPropertyDescriptor<Geo, IAcadObject>("Handle", new LocalizableString("Handle"));
        _GCOMPropertyDescriptor<Geo, IAcadObject> tolerant = new _GCOMPropertyDescriptor<Geo, IAcadObject>("Handle", new LocalizableString("Handle"), true);
        _GCOMPropertyDescriptor<Geo, IAcadObject> unknown = new _GCOMPropertyDescriptor<Geo, IAcadObject>(
            "Colour", new LocalizableString("Colour"), BuiltinType.Unitless, UserInterfaceEditorType.String, true);

        Assert.Equal(m_drawing.FirstId.ToString(), "(" + handle.getValue(m_drawing.First) + ")");
        // An object that is not a Geo yields null; a Geo never added to the database makes the
        // plain descriptor throw TargetInvocationException, while the tolerant one returns null.
        Assert.Null(handle.getValue(new DictionaryRecord()));
        Assert.Null(tolerant.getValue(new Geo()));
        Assert.Null(unknown.getValue(m_drawing.First));
        Assert.Throws<TargetInvocationException>(() => handle.getValue(new Geo()));
    }

    [Fact]
    public void VertexDescriptorsCollectThePointsOfTheirType()
    {
        Point3d[] points = { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1, 0) };
        Polygon polygon = new Polygon { Points = points };

        // Counted and enumerated reads must return the same three points in the same order.
        Assert.Equal(points, (Point3dCollection)new _GGetVerticesPropertyDescriptorInt<Polygon>("Vertices", new LocalizableString("Vertices")).getValue(polygon));
        Assert.Equal(points, (Point3dCollection)new _GEnumVerticesPropertyDescriptor<Polygon>("Vertices", new LocalizableString("Vertices")).getValue(polygon));
        // Without a count the points are read until the getter fails.
        Assert.Equal(points, (Point3dCollection)new _GGetVerticesPropertyDescriptorShort<ShortPolygon>("Vertices", new LocalizableString("Vertices")).getValue(new ShortPolygon { Points = points }));
        // A Geo is not a Polygon, so the descriptor returns null rather than throwing.
        Assert.Null(new _GGetVerticesPropertyDescriptorInt<Polygon>("Vertices", new LocalizableString("Vertices")).getValue(m_drawing.First));

        // Entries are opened one by one; those that are not vertices are passed over.
        VertexList list = new VertexList();
        list.Entries.Add(m_drawing.Database.AddDBObject(new Vertex { Position = points[0] }));
        // The style id opens to a real object that is not a Vertex, placed between two vertices.
        list.Entries.Add(m_drawing.StyleId);
        list.Entries.Add(m_drawing.Database.AddDBObject(new Vertex { Position = points[2] }));
        _GEnumVerticesPropertyDescriptor<VertexList, Vertex> entries = new _GEnumVerticesPropertyDescriptor<VertexList, Vertex>(
            "Vertices", new LocalizableString("Vertices"), BuiltinType.Length, UserInterfaceEditorType.Unspecified);
        Assert.Equal(new[] { points[0], points[2] }, (Point3dCollection)entries.getValue(list));
    }

    [Fact]
    public void DisposableCollectionProviderComparesItemsAndDisposesTheCollectionsItWasHanded()
    {
        ItemsFactory items = new ItemsFactory();
        Rack first = new Rack { Names = new[] { "a", "b" } };
        Rack second = new Rack { Names = new[] { "a", "c" } };
        Rack same = new Rack { Names = new[] { "a", "b" } };
        ObjectId firstId = m_drawing.Database.AddDBObject(first);
        // Reporting the Rack's object stores its descriptors before it is compared; the cache is
        // then cleared so the newly registered factory is consulted.
        m_drawing.Run("Report", firstId);
        CacheManager.clearAll();
        PropertyProviderManager.getInstance().registerCustomProviderFactory(items);
        try
        {
            Assert.False(new PropertyManager().getProperties(firstId, m_drawing.Database.AddDBObject(second)).arePropertiesEquivalent());
            Assert.True(new PropertyManager().getProperties(firstId, m_drawing.Database.AddDBObject(same)).arePropertiesEquivalent());
            Assert.NotEmpty(first.Handed);
            // Every collection handed out, on all three racks, must end up disposed; NotEmpty
            // keeps the check from passing with nothing to check.
            Assert.All(first.Handed.Concat(second.Handed).Concat(same.Handed), list => Assert.True(list.Disposed));
        }
        finally
        {
            // The manager is a shared singleton, so the factory is removed even when an assertion
            // fails and later tests are unaffected.
            PropertyProviderManager.getInstance().unregisterCustomProviderFactory(items);
        }
    }
}
