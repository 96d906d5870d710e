using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement;

/// <summary>
/// Fallback provider that compares any two objects through the base class's generic comparison.
/// </summary>
public class GenericPropertyProvider : ProviderBase
{
  //*
  //* Constructors...
  //*
  public GenericPropertyProvider()
  {
  }
  public GenericPropertyProvider(bool exactEquivalence)
  : base(exactEquivalence)
  {
    // Both holders exist even without objects, so collectValues and the comparison can always
    // dereference them.
    initializeObjects(null, null);
  }
  public GenericPropertyProvider(object obj1, object obj2)
  {
    initializeObjects(obj1, obj2);
  }

  //*
  //* Constructor.
  //*
  public GenericPropertyProvider(object obj1, object obj2, bool exactEquivalence)
  : base(exactEquivalence)
  {
    initializeObjects(obj1, obj2);
  }



  //*
  //* Constructor for more automated instantiation of PropertyProviderBase class.
  //*
  protected GenericPropertyProvider(object obj1, object obj2,
                                   IPropertyProvider parentProvider)
  : base(parentProvider)
  {
    initializeObjects(obj1, obj2);
  }

  //*************************************
  //* Methods...
  //*************************************
  //*
  //* Compares the property values present with each other for equivalence...as defined in this particular class.
  //* That's why this function is called arePropertiesEquivalent() instead of arePropertyValuesEquivalent().
  //*
  public override bool arePropertiesEquivalent()
  {
    // Either target may be null here, since the factory accepts a pair with only one non-null
    // object.
    return impArePropertiesEquivalent(m_objProps1.TargetObject, m_objProps2.TargetObject);
  }

  //*
  //* Collect the current property values from the source objects.
  //*
  public override bool collectValues()
  {
    return collectValues(m_objProps1.TargetObject, m_objProps2.TargetObject);
  }

  //*
  //* Initializes the helper objects for use in collecting property values.
  //*
  private void initializeObjects(object obj1, object obj2)
  {
    // we don't want the parent to collect properties because its too early.
    // We'll redirect it over to here and pass it through again on purpose.
    if (ParentProvider != null)
    {
      m_objProps1 = new GenericObjectProperties(obj1, ParentProvider.objectPropertiesAt(0));
      m_objProps2 = new GenericObjectProperties(obj2, ParentProvider.objectPropertiesAt(1));
    }
    else
    {
      m_objProps1 = new GenericObjectProperties(obj1);
      m_objProps2 = new GenericObjectProperties(obj2);
      // This runs only without a parent. Under a parent, the holders are linked to the parent's
      // holders at index 0 and 1 instead.
      transferCommonProperties();
    }
  }

  //*
  //* Determines whether a provider is valid for the objects, returning it if it is.
  //* IMPORTANT!!! DO NOT OVERRIDE and use the base class.
  //*
  internal static GenericPropertyProvider createProvider(object subObject1, object subObject2, IPropertyProvider parent)
  {
    // If at least one data element can be evaluated by this provider.
    if (subObject1 != null || subObject2 != null)
    {
      return new GenericPropertyProvider(subObject1, subObject2, parent);
    }
    return null;
  }
}
