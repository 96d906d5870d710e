using System.Collections;

namespace Autodesk.Aec.PropertyManagement;
/// <summary>
/// Compares two collection-valued objects. Whichever collection has more elements supplies the
/// property holder used as the instance template.
/// </summary>
public class CollectionPropertyProvider : ProviderBase
{
  /// <summary>
  /// These are the element counts of the two targets, and -1 means not counted yet. They are filled
  /// on the first objectPropertiesAsInstance call and reused on later calls.
  /// </summary>
  private int m_countObj1 = -1;
  private int m_countObj2 = -1;

  // CONSTRUCTORS
  public CollectionPropertyProvider()
  {
  }

  public CollectionPropertyProvider(bool exactEquivalence)
  : base(exactEquivalence)
  {
    // Both holders are created even with no objects, so later calls always find them set.
    initializeObjects(null, null);
  }
  public CollectionPropertyProvider(object obj1, object obj2)
  {
    initializeObjects(obj1, obj2);
  }


  //*
  //* Constructor.
  //*
  public CollectionPropertyProvider(object obj1, object obj2,
                                  bool exactEquivalence)
  : base(exactEquivalence)
  {
    initializeObjects(obj1, obj2);
  }



  //*
  //* Constructor for more automated instantiation of PropertyProviderBase class.
  //*
  protected CollectionPropertyProvider(object obj1, object obj2,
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
  //* Returns object to set the object collection property for the provider based on the count of the objects.
  //*
  protected override PropertiesBase objectPropertiesAsInstance()
  {
    if (!AllowNullObjects && areObjectsNull())
      return null;

    if (!m_objProps1.isObjectNull() && !m_objProps1.isObjectNull())
    {
      IEnumerable enum1 = m_objProps1.TargetObject as IEnumerable;
      IEnumerable enum2 = m_objProps2.TargetObject as IEnumerable;
      // Counting happens only once, because a non-ICollection target has to be walked in full to
      // count it.
      if (m_countObj1 < 0 && m_countObj2 < 0)
      {
        m_countObj1 = enumeratorSize(enum1);
        m_countObj2 = enumeratorSize(enum2);
      }
      // Ties go to the first object. For example, counts 3 and 3 pick m_objProps1, while 2 and 5
      // pick m_objProps2.
      if (m_countObj1 >= m_countObj2)
        return m_objProps1;
      else
        return m_objProps2;
    }
    if (!m_objProps1.isObjectNull())
      return m_objProps1;
    return m_objProps2;
  }

  //*
  //* Initializes the PropertiesBase objects or redirects the data provided for them from a parent class.
  //*
  private void initializeObjects(object obj1, object obj2)
  {
    // we don't want the parent to collect properties because its too early.
    // We'll redirect it over to here and pass it through again on purpose.
    if (ParentProvider != null)
    {
      // Each holder is linked to the parent's holder at the same index, 0 for the first object and
      // 1 for the second. transferCommonProperties runs only for a top-level provider.
      m_objProps1 = new CollectionObjectProperties(obj1, ParentProvider.objectPropertiesAt(0));
      m_objProps2 = new CollectionObjectProperties(obj2, ParentProvider.objectPropertiesAt(1));
    }
    else
    {
      m_objProps1 = new CollectionObjectProperties(obj1);
      m_objProps2 = new CollectionObjectProperties(obj2);
      transferCommonProperties();
    }
  }

  //*
  //* Returns the size of the collection object.
  //*
  private int enumeratorSize(IEnumerable enumerator)
  {
    int nSize = 0;
    // A null enumerable counts as 0, and so does a target that is not IEnumerable, since `as`
    // yields null.
    if (enumerator != null)
    {
      // Try to cast as an ICollection because if it is quite efficient.
      // Otherwise....we'll walk through the list and count it up ourselves.
      if (enumerator is ICollection)
      {
        ICollection col = enumerator as ICollection;
        nSize = col.Count;
      }
      else
      {
        // Walking a lazy sequence runs its producer once for the count alone.
        IEnumerator en = enumerator.GetEnumerator();
        while (en.MoveNext()) { nSize++; }
      }
    }
    return nSize;
  }


  //*
  //* Determines whether a provider is valid for the objects, returning it if it is.
  //* IMPORTANT!!! DO NOT OVERRIDE and use the base class.
  //*
  internal static CollectionPropertyProvider createProvider(object subObject1, object subObject2,
                                                                            IPropertyProvider parent)
  {
    // If the two data elements are collections.
    if (isValid(subObject1) || isValid(subObject2))
    {
      return new CollectionPropertyProvider(subObject1, subObject2, parent);
    }
    return null;
  }

  //*
  //* Returns whether the object is a IEnumerable object
  //*
  internal static bool isValid(object obj)
  {
    if (obj == null)
      return false;
    // A string object is actually a  collection of characters so we don't want to handle these.
    if (obj is string || obj.GetType().IsSubclassOf(typeof(string)))
      return false;
    return (obj is IEnumerable);
  }
}
