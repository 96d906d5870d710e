/*
 * Exercises PropertyManager end to end on a shared drawing whose first and second Geos differ in
 * length, shape and classifications: collecting and comparing properties, nesting complex values
 * in sub-providers, caching results per drawing, filtering by DifferencesOnly,
 * ComparablePropertiesOnly and per-property compare types, list comparison, one-sided pairs and
 * the environment check. Some tests change a stored property's CompareType, and some report a new
 * type and clear the cache before comparing so fresh descriptors and results are used.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyManagement;
using AecPropertyManagement.Tests.DatabaseServices;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;

namespace AecPropertyManagement.Tests;

public class PropertyManagerTests
{
    private readonly Drawing m_drawing = Drawing.Reported();

    internal static IPropertyDescriptor descriptor(IPropertyProvider provider, string name)
    {
        // Single throws when the name is missing or repeated, so a test fails at once if a
        // provider lists a property twice.
        return provider.PropertyDescriptors.Cast<IPropertyDescriptor>().Single(property => property.Name == name);
    }

    private static PropertyDescriptor storedGeoProperty(string name)
    {
        // Tests change the descriptor this returns to alter how later comparisons treat that
        // property.
        ClassDescriptor geo = PropertyUtilities.loadClassDescriptor(typeof(Geo));
        return (PropertyDescriptor)geo.LocalizableProperties[geo.findLocalizableMember(name)];
    }

    /// <summary>
    /// A Geo that agrees with the drawing's first one in every property.
    /// </summary>
    private ObjectId addCopyOfFirst()
    {
        Geo copy = new Geo { Length = 2.5, Description = "Anchor", Shape = GeoShape.Box, StyleId = m_drawing.StyleId };
        copy.Classifications.Add("Structural");
        return m_drawing.Database.AddDBObject(copy);
    }

    [Fact]
    public void PropertyManagerCollectsAndComparesTwoDrawingObjects()
    {
        AutocadPropertyProvider provider = new PropertyManager().getProperties(m_drawing.FirstId, m_drawing.SecondId);

        Assert.True(provider.collectProperties());
        // Display names carry the asterisk prefix and are listed alphabetically.
        Assert.Equal(new[] { "*Classifications", "*Description", "*Length", "*Location", "*Locked", "*Shape", "*StyleId" },
            provider.PropertyDescriptors.Cast<IPropertyDescriptor>().Select(property => property.DisplayName));
        IObjectProperties first = provider.objectPropertiesAt(0);
        IObjectProperties second = provider.objectPropertiesAt(1);
        Assert.Equal(2.5, first.getValue(descriptor(provider, "Length")));
        // getValue gives typed values and getFormattedValue text; Shape already comes back as its
        // display string.
        Assert.Equal("4", second.getFormattedValue(descriptor(provider, "Length")));
        Assert.Equal("*Box", first.getValue(descriptor(provider, "Shape")));
        Assert.Equal("*Cylinder", second.getFormattedValue(descriptor(provider, "Shape")));
        Assert.False(provider.arePropertiesEquivalent());
        Assert.False(provider.areEquivalent());

        // The same call also accepts the wrapping ObjectId type built from the database ids.
        AutocadPropertyProvider same = new PropertyManager().getProperties(
            new Autodesk.Aec.DatabaseServices.ObjectId(m_drawing.FirstId), new Autodesk.Aec.DatabaseServices.ObjectId(addCopyOfFirst()));
        // Equivalence can be asked without calling collectProperties first.
        Assert.True(same.arePropertiesEquivalent());
        Assert.True(same.areEquivalent());
    }

    [Fact]
    public void ComplexValuesComeBackAsNestedProvidersCollectedInTheirTurn()
    {
        AutocadPropertyProvider provider = new PropertyManager().getProperties(m_drawing.FirstId, m_drawing.SecondId);
        provider.collectProperties();
        IObjectProperties first = provider.objectPropertiesAt(0);

        // StyleId yields a nested provider on side one and null on side two, since the nested
        // provider holds both styles.
        AutocadPropertyProvider style = Assert.IsType<AutocadPropertyProvider>(first.getValue(descriptor(provider, "StyleId")));
        Assert.Null(provider.objectPropertiesAt(1).getValue(descriptor(provider, "StyleId")));
        Assert.Equal("Standard", style.objectPropertiesAt(1).getValue(descriptor(style, "Name")));
        Assert.True(style.arePropertiesEquivalent());
        ClassificationCollectionPropertyProvider classifications =
            Assert.IsType<ClassificationCollectionPropertyProvider>(first.getValue(descriptor(provider, "Classifications")));
        // The shorter classification list is padded with null so both sides have one value per
        // descriptor.
        Assert.Equal(new object[] { "Structural", null },
            classifications.PropertyDescriptors.Cast<IPropertyDescriptor>().Select(item => classifications.objectPropertiesAt(0).getValue(item)));
        Assert.Equal(new object[] { "Structural", "Temporary" },
            classifications.PropertyDescriptors.Cast<IPropertyDescriptor>().Select(item => classifications.objectPropertiesAt(1).getValue(item)));
        Assert.False(classifications.arePropertiesEquivalent());
        // Location, a Point3d, goes to the generic provider when no factory overrides it.
        Assert.IsType<GenericPropertyProvider>(first.getValue(descriptor(provider, "Location")));

        // Collections without classifications go to the plain collection provider.
        ObjectId bare1 = m_drawing.Database.AddDBObject(new Geo());
        ObjectId bare2 = m_drawing.Database.AddDBObject(new Geo());
        AutocadPropertyProvider bare = new PropertyManager().getProperties(bare1, bare2);
        bare.collectProperties();
        Assert.IsType<CollectionPropertyProvider>(bare.objectPropertiesAt(0).getValue(descriptor(bare, "Classifications")));

        // One object's properties alone nest their complex values as sub-properties.
        AutocadObjectProperties alone = new AutocadObjectProperties(new Autodesk.Aec.DatabaseServices.ObjectId(m_drawing.FirstId));
        alone.collectProperties();
        IPropertyDescriptor classificationsProperty = alone.PropertyDescriptors.Cast<IPropertyDescriptor>().Single(property => property.Name == "Classifications");
        // getRawValue returns the nested object properties themselves rather than a provider.
        ClassificationCollectionObjectProperties items = Assert.IsType<ClassificationCollectionObjectProperties>(alone.getRawValue(classificationsProperty));
        Assert.Equal("Structural", items.getValue((IPropertyDescriptor)items.PropertyDescriptors[0]));
        Assert.IsType<AutocadObjectProperties>(alone.getRawValue(alone.PropertyDescriptors.Cast<IPropertyDescriptor>().Single(property => property.Name == "StyleId")));
    }

    [Fact]
    public void ResultsAreCachedPerDrawingAndUsedByASecondProviderForThePair()
    {
        PropertyManager manager = new PropertyManager();
        ObjectId copyId = addCopyOfFirst();
        // Values read before the descriptors fail, and nothing is cached from them.
        Assert.False(manager.getProperties(m_drawing.SecondId, copyId).collectValues());
        AutocadPropertyProvider afterFailure = manager.getProperties(m_drawing.SecondId, copyId);
        Assert.True(afterFailure.collectProperties());
        Assert.Equal(4.0, afterFailure.objectPropertiesAt(0).getValue(descriptor(afterFailure, "Length")));
        Assert.True(manager.getProperties(m_drawing.FirstId, copyId).arePropertiesEquivalent());
        AutocadPropertyProvider collected = manager.getProperties(m_drawing.FirstId, m_drawing.SecondId);
        collected.collectProperties();

        m_drawing.First.Length = 9;

        // After the first Geo's length changes, the ordered pair compared earlier is still
        // equivalent and the first side still reads 2.5, showing cached results are used; the
        // reversed pair has no cached result and sees the new length.
        Assert.True(manager.getProperties(m_drawing.FirstId, copyId).arePropertiesEquivalent());
        Assert.False(manager.getProperties(copyId, m_drawing.FirstId).arePropertiesEquivalent());
        AutocadPropertyProvider again = manager.getProperties(m_drawing.FirstId, m_drawing.SecondId);
        again.collectProperties();
        Assert.Equal(2.5, again.objectPropertiesAt(0).getValue(descriptor(again, "Length")));
    }

    [Fact]
    public void DifferencesOnlyKeepsTheDifferingProperties()
    {
        AutocadPropertyProvider provider = new PropertyManager().getProperties(m_drawing.FirstId, m_drawing.SecondId);
        // Set before collecting so that only differing properties receive values.
        provider.DifferencesOnly = true;

        provider.collectProperties();

        // Only these three differ between the two Geos; names are sorted because the dictionary's
        // key order is not fixed.
        Assert.Equal(new[] { "Classifications", "Length", "Shape" },
            provider.objectPropertiesAt(0).PropertyValues.Keys.Cast<IPropertyDescriptor>().Select(property => property.Name).OrderBy(name => name));
    }

    [Fact]
    public void ComparablePropertiesOnlyLeavesOutPropertiesKeptOutOfComparison()
    {
        // Marks Length as excluded in the stored descriptor; the longer copy differs from the
        // first Geo only in Length.
        storedGeoProperty("Length").CompareType = CompareType.Exclude;
        Geo longer = new Geo { Length = 7, Description = "Anchor", Shape = GeoShape.Box, StyleId = m_drawing.StyleId };
        longer.Classifications.Add("Structural");
        ObjectId longerId = m_drawing.Database.AddDBObject(longer);

        // Both providers cover the same pair and differ only in ComparablePropertiesOnly, set
        // before collecting.
        AutocadPropertyProvider all = new PropertyManager().getProperties(m_drawing.FirstId, longerId);
        all.collectProperties();
        AutocadPropertyProvider comparable = new PropertyManager().getProperties(m_drawing.FirstId, longerId);
        comparable.ComparablePropertiesOnly = true;
        comparable.collectProperties();

        Assert.Contains("Length", all.PropertyDescriptors.Cast<IPropertyDescriptor>().Select(property => property.Name));
        Assert.DoesNotContain("Length", comparable.PropertyDescriptors.Cast<IPropertyDescriptor>().Select(property => property.Name));
        // Even while Length is listed, the excluded property does not count against equivalence.
        Assert.True(all.arePropertiesEquivalent());
    }

    [Fact]
    public void IncludeNoPropertiesCarriesACompareStateInPlaceOfTheValue()
    {
        // Both sides get a compare state instead of a value: Different when both exist and differ,
        // Present and Missing when one side is absent.
        storedGeoProperty("Length").CompareType = CompareType.Include_NoProperties;
        storedGeoProperty("Classifications").CompareType = CompareType.Include_NoProperties;

        AutocadPropertyProvider pair = new PropertyManager().getProperties(m_drawing.FirstId, m_drawing.SecondId);
        pair.collectProperties();
        AutocadPropertyProvider oneSided = new PropertyManager().getProperties(m_drawing.FirstId, ObjectId.Null);
        oneSided.collectProperties();

        Assert.Equal("Different", pair.objectPropertiesAt(0).getValue(descriptor(pair, "Length")));
        Assert.Equal("Different", pair.objectPropertiesAt(1).getValue(descriptor(pair, "Length")));
        Assert.Equal("Present", oneSided.objectPropertiesAt(0).getValue(descriptor(oneSided, "Length")));
        Assert.Equal("Missing", oneSided.objectPropertiesAt(1).getValue(descriptor(oneSided, "Length")));

        // A complex value is held by the nested provider on side one, whichever side it came from.
        AutocadPropertyProvider mirrored = new PropertyManager().getProperties(ObjectId.Null, m_drawing.SecondId);
        mirrored.collectProperties();
        Assert.Equal("Missing", mirrored.objectPropertiesAt(0).getValue(descriptor(mirrored, "Classifications")));
        Assert.Equal("Present", mirrored.objectPropertiesAt(1).getValue(descriptor(mirrored, "Classifications")));
    }

    [Fact]
    public void ListsAreComparedItemByItem()
    {
        ObjectId firstId = m_drawing.Database.AddDBObject(new Roster { Names = { "a", "b" } });
        // Reporting the Roster stores its descriptors; clearing the cache then lets the comparison
        // use them.
        m_drawing.Run("Report", firstId);
        CacheManager.clearAll();

        AutocadPropertyProvider provider = new PropertyManager().getProperties(firstId, m_drawing.Database.AddDBObject(new Roster { Names = { "a", "b" } }));
        provider.collectProperties();

        Assert.True(provider.arePropertiesEquivalent());
        Assert.IsType<CollectionPropertyProvider>(provider.objectPropertiesAt(0).getValue(descriptor(provider, "Names")));
        // Lists compared on their own, with no owner.
        CollectionPropertyProvider lists = new CollectionPropertyProvider(new List<string> { "a" }, new List<string> { "b" });
        Assert.True(lists.collectProperties());
        // The two lists differ in their only item.
        Assert.False(lists.arePropertiesEquivalent());
    }

    [Fact]
    public void APairWithOneSideMissingIsComparedToo()
    {
        AutocadPropertyProvider provider = new PropertyManager().getProperties(m_drawing.FirstId, ObjectId.Null);
        // With DifferencesOnly set, a missing second object still yields values for the first side
        // and null for the second.
        provider.DifferencesOnly = true;

        Assert.True(provider.collectProperties());

        Assert.Equal(2.5, provider.objectPropertiesAt(0).getValue(descriptor(provider, "Length")));
        Assert.Null(provider.objectPropertiesAt(1).getValue(descriptor(provider, "Length")));
        Assert.Equal("Anchor", provider.objectPropertiesAt(0).getValue(descriptor(provider, "Description")));
        Assert.False(provider.arePropertiesEquivalent());
        Assert.False(provider.areEquivalent());
        // Two missing objects count as equivalent, unlike one missing.
        Assert.True(new PropertyManager().getProperties(ObjectId.Null, ObjectId.Null).areEquivalent());
    }

    [Fact]
    public void TheEnvironmentIsInitializedOnlyWhileTheClassValidatorLoads()
    {
        string validator = ClassValidator.filename("Properties");
        Assert.True(PropertyManager.isEnvironmentInitialized());
        // Moving the validator file aside makes the check fail; the finally block moves it back so
        // later tests still find it.
        File.Move(validator, validator + ".away");
        try
        {
            Assert.False(PropertyManager.isEnvironmentInitialized());
        }
        finally
        {
            File.Move(validator + ".away", validator);
        }
    }
}
