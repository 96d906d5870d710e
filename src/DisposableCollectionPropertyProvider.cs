namespace Autodesk.Aec.PropertyManagement;

/// <summary>
/// A collection provider whose two property holders own their targets and are disposed along with
/// it.
/// </summary>
public class DisposableCollectionPropertyProvider : CollectionPropertyProvider, IDisposable
{
  public DisposableCollectionPropertyProvider()
  {
  }

  public DisposableCollectionPropertyProvider(bool exactEquivalence)
  : base(exactEquivalence)
  {
    // The base constructor already built plain holders; this call replaces them with disposable
    // ones.
    initializeObjects(null, null);
  }
  public DisposableCollectionPropertyProvider(object obj1, object obj2)
  {
    initializeObjects(obj1, obj2);
  }


  //*
  //* Constructor.
  //*
  public DisposableCollectionPropertyProvider(object obj1, object obj2,
                                            bool exactEquivalence)
  : base(exactEquivalence)
  {
    initializeObjects(obj1, obj2);
  }



  //*
  //* Constructor with a parent provider.
  //*
  public DisposableCollectionPropertyProvider(object obj1, object obj2,
                                            IPropertyProvider parentProvider)
  : base(null, null, parentProvider)
  {
    // The base gets null objects and builds placeholder holders linked to the parent. This call
    // replaces them with disposable holders for the real objects.
    initializeObjects(obj1, obj2);
  }

  //*
  //* Initializes the PropertiesBase variables and prepares them for use in collecting the value or apply state properties.
  //*
  private void initializeObjects(object obj1, object obj2)
  {
    // we don't want the parent to collect properties because its too early.
    // We'll redirect it over to here and pass it through again on purpose.
    if (ParentProvider != null)
    {
      m_objProps1 = new DisposableCollectionObjectProperties(obj1, ParentProvider.objectPropertiesAt(0));
      m_objProps2 = new DisposableCollectionObjectProperties(obj2, ParentProvider.objectPropertiesAt(1));
    }
    else
    {
      m_objProps1 = new DisposableCollectionObjectProperties(obj1);
      m_objProps2 = new DisposableCollectionObjectProperties(obj2);
      transferCommonProperties();
    }
  }

  public void Dispose()
  {
    // The second holder is disposed before the first. Both fields are nulled, so a repeated
    // Dispose only sees nulls.
    PropertyUtilities.disposeOfObject(m_objProps2);
    PropertyUtilities.disposeOfObject(m_objProps1);
    m_objProps2 = null;
    m_objProps1 = null;
  }
}
