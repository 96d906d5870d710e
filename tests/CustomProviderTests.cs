/*
 * Defines custom provider factories and checks how the shared provider manager uses them when two
 * Geos are compared. GeoHandleFactory appends a nested provider of handles under each compared
 * Geo, PointFactory replaces the built-in provider for points, and UnbuildablePointFactory names a
 * provider it cannot construct. Factories are registered by type or by instance and unregistered
 * in the same form in a finally block, because the manager is a singleton shared by all tests.
 */
using System.Collections;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyManagement;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;

namespace AecPropertyManagement.Tests;

/// <summary>
/// A caller's properties of a Geo: its handle, read through its COM object.
/// </summary>
public class GeoHandleProperties : _GSimpleObjectProperties<Geo>
{
    protected override string getLocalString()
    {
        return "Handle";
    }

    protected override void addPropertyDescriptors()
    {
        // The name must match the COM property the handle is read from; it is the only descriptor,
        // so tests find it at index zero.
        m_properties.Add(new _GCOMPropertyDescriptor<Geo, IAcadObject>("Handle", new LocalizableString("Handle")));
    }
}

public class GeoHandleProvider : _GSimplePropertyProvider<GeoHandleProperties, Geo>
{
    public GeoHandleProvider(object obj1, object obj2, IPropertyProvider parent)
        : base(obj1, obj2, parent)
    {
    }

    /// <summary>
    /// Supports Geo and the types derived from it.
    /// </summary>
    public GeoHandleProvider()
        : base(true)
    {
    }

    protected override string getLocalString()
    {
        // The handle provider test expects this string as the provider's DisplayName.
        return "Handles";
    }
}

/// <summary>
/// Appends the handles under every compared Geo.
/// </summary>
public class GeoHandleFactory : _GPropertyProviderFactory<GeoHandleProvider, Geo>
{
}

/// <summary>
/// Compares points by their coordinates, in place of the built-in provider.
/// </summary>
public class PointProvider : _GGenericPropertyProvider<Point3d>
{
    public PointProvider(object obj1, object obj2, IPropertyProvider parent)
        : base(obj1, obj2, parent)
    {
    }
}

public class PointFactory : _GPropertyProviderFactory<PointProvider, Point3d>
{
    /// <summary>
    /// The Override behavior is what makes Location come back as a PointProvider instead of the
    /// generic provider.
    /// </summary>
    public PointFactory()
        : base(PropertyCollectionBehaviorType.Override)
    {
    }
}

/// <summary>
/// Builds no provider: the provider type it names has no (object, object, parent) constructor.
/// </summary>
public class UnbuildablePointFactory : _GPropertyProviderFactory<GenericPropertyProvider, Point3d>
{
    public UnbuildablePointFactory()
        : base(PropertyCollectionBehaviorType.Override)
    {
    }
}

public class CustomProviderTests
{
    private readonly Drawing m_drawing = Drawing.Reported();

    [Fact]
    public void AppendAndOverrideFactoriesJoinTheComparison()
    {
        PropertyProviderManager manager = PropertyProviderManager.getInstance();
        PointFactory points = new PointFactory();
        // One factory is registered by type and one by instance; each must be unregistered in the
        // same form.
        manager.registerCustomProviderFactory(typeof(GeoHandleFactory));
        manager.registerCustomProviderFactory(points);
        try
        {
            AutocadPropertyProvider provider = new PropertyManager().getProperties(m_drawing.FirstId, m_drawing.SecondId);
            provider.collectProperties();

            // Exactly one appended descriptor is expected, and its value is a GeoHandleProvider
            // over the same pair.
            AdditionalProviderPropertyDescriptor appended = provider.PropertyDescriptors.OfType<AdditionalProviderPropertyDescriptor>().Single();
            GeoHandleProvider handles = Assert.IsType<GeoHandleProvider>(provider.objectPropertiesAt(0).getValue(appended));
            IPropertyDescriptor handle = (IPropertyDescriptor)handles.PropertyDescriptors[0];
            Assert.Equal(m_drawing.FirstId.ToString(), "(" + handles.objectPropertiesAt(0).getValue(handle) + ")");
            Assert.Equal(m_drawing.SecondId.ToString(), "(" + handles.objectPropertiesAt(1).getValue(handle) + ")");
            PointProvider location = Assert.IsType<PointProvider>(provider.objectPropertiesAt(0).getValue(PropertyManagerTests.descriptor(provider, "Location")));
            // The test expects the two Geos' locations to differ.
            Assert.False(location.arePropertiesEquivalent());

            // Collected again, once the cached results are gone, the handles are appended once.
            CacheManager.clearAll();
            // Collecting again must reuse the appended provider rather than add a second
            // descriptor, which Single would reject.
            Assert.True(provider.collectProperties());
            Assert.Same(handles, provider.objectPropertiesAt(0).getValue(provider.PropertyDescriptors.OfType<AdditionalProviderPropertyDescriptor>().Single()));

            // Two objects that agree in every property still differ in their appended handles.
            Geo copy = new Geo { Length = 2.5, Description = "Anchor", Shape = GeoShape.Box, StyleId = m_drawing.StyleId };
            copy.Classifications.Add("Structural");
            Assert.False(new PropertyManager().getProperties(m_drawing.FirstId, m_drawing.Database.AddDBObject(copy)).arePropertiesEquivalent());
        }
        finally
        {
            manager.unregisterCustomProviderFactory(typeof(GeoHandleFactory));
            manager.unregisterCustomProviderFactory(points);
        }
    }

    [Fact]
    public void RegistrationRefusesNonFactoriesAndDuplicatesAndUnregisteringStopsAFactory()
    {
        PropertyProviderManager manager = PropertyProviderManager.getInstance();
        // Null is refused with ArgumentNullException, a type that is not a factory with
        // ArgumentException, and a second registration of the same type with ArgumentException
        // too.
        Assert.Throws<ArgumentNullException>(() => manager.registerCustomProviderFactory((Type)null));
        Assert.Throws<ArgumentException>(() => manager.registerCustomProviderFactory(typeof(string)));
        manager.registerCustomProviderFactory(typeof(GeoHandleFactory));
        try
        {
            Assert.Throws<ArgumentException>(() => manager.registerCustomProviderFactory(typeof(GeoHandleFactory)));
        }
        finally
        {
            manager.unregisterCustomProviderFactory(typeof(GeoHandleFactory));
        }

        // An Override factory that builds nothing is passed over.
        UnbuildablePointFactory unbuildable = new UnbuildablePointFactory();
        manager.registerCustomProviderFactory(unbuildable);
        try
        {
            AutocadPropertyProvider provider = new PropertyManager().getProperties(m_drawing.FirstId, m_drawing.SecondId);
            provider.collectProperties();
            // No descriptor is appended and Location falls back to the generic provider, so the
            // failed construction neither throws nor displaces the built-in provider.
            Assert.Empty(provider.PropertyDescriptors.OfType<AdditionalProviderPropertyDescriptor>());
            Assert.IsType<GenericPropertyProvider>(provider.objectPropertiesAt(0).getValue(PropertyManagerTests.descriptor(provider, "Location")));
        }
        finally
        {
            manager.unregisterCustomProviderFactory(unbuildable);
        }
    }
}
