using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement;

/// <summary>
/// Provider for TTYPE objects whose two holders are TPROPERTIES instances, created with new() and
/// then initialized.
/// </summary>
public abstract class _GSimplePropertyProvider<TPROPERTIES, TTYPE> : SimplePropertyProvider where TPROPERTIES : SimpleObjectProperties, new()
{
  //*
  //* Methods overridden from the SimpleObjectPropertyProvider class
  //*
  protected abstract string getLocalString();


  //*
  //* Constructors.
  //*
  public _GSimplePropertyProvider()
  {
    initialize();
  }
  public _GSimplePropertyProvider(bool supportsSubclassesForValidity)
  {
    SupportSubclassesForValidity = supportsSubclassesForValidity;
    // getName and getLocalString run inside the constructor, so overrides must not depend on
    // derived fields.
    initialize();
  }
  //*
  //* Constructor.
  //*
  public _GSimplePropertyProvider(object obj1, object obj2,
               IPropertyProvider parentProvider)
  : base(parentProvider)
  {
    initialize(obj1, obj2);
  }
  public _GSimplePropertyProvider(object obj1, object obj2,
               IPropertyProvider parentProvider, bool supportsSubclassesForValidity, 
               bool useParentProviderForDisplayName)
    : base(parentProvider)
  {
    SupportSubclassesForValidity = supportsSubclassesForValidity;
    initialize(obj1, obj2);
    // Applied after initialize, so it replaces the text from getLocalString.
    if (useParentProviderForDisplayName && (parentProvider != null))
      DisplayName = parentProvider.DisplayName;
  }



  protected virtual string getName()
  {
    return typeof(TTYPE).Name;
  }

  private void initialize()
  {
    ClassType = typeof(TTYPE);
    Name = getName();
    DisplayName = getLocalString();
  }

  private void initialize(object obj1, object obj2)
  {
    initialize();

    // we don't want the parent to collect properties because its too early.
    // We'll redirect it over to here and pass it through again on purpose.
    if (ParentProvider != null)
    {
      // Each holder is linked to the parent's holder at the same index, and
      // transferCommonProperties is skipped.
      m_objProps1 = new TPROPERTIES();
      m_objProps1.initialize(obj1, ParentProvider.objectPropertiesAt(0));
      m_objProps2 = new TPROPERTIES();
      m_objProps2.initialize(obj2, ParentProvider.objectPropertiesAt(1));
    }
    else
    {
      m_objProps1 = new TPROPERTIES();
      m_objProps1.initialize(obj1);
      m_objProps2 = new TPROPERTIES();
      m_objProps2.initialize(obj2);
      transferCommonProperties();
    }
  }

  public virtual bool supportsType(Type type)
  {
    if (SupportSubclassesForValidity)
      return type == typeof(TTYPE) || type.IsSubclassOf(typeof(TTYPE));
    return (type == typeof(TTYPE));
  }

  public override bool arePropertiesEquivalent()
  {
    ObjectId id1 = PropertyUtilities.getObjectId(m_objProps1.TargetObject);
    ObjectId id2 = PropertyUtilities.getObjectId(m_objProps2.TargetObject);
    // The objects are compared directly only when neither target has an ObjectId. If either has
    // one, both ids go to the id comparison, even if one is null.
    if (id1.IsNull && id2.IsNull)
      return impArePropertiesEquivalent(m_objProps1.TargetObject, m_objProps2.TargetObject);

    // ObjectIds if the targets are actually a database object and its not open
    return (impArePropertiesEquivalentAsObjectIds(id1, id2));
  }

  //*
  //* Collect the current property values from the source objects.
  //*
  public override bool collectValues()
  {
    ObjectId id1 = PropertyUtilities.getObjectId(m_objProps1.TargetObject);
    ObjectId id2 = PropertyUtilities.getObjectId(m_objProps2.TargetObject);
    // The same rule as the comparison: one non-null id is enough to switch to the id-based path.
    if (id1.IsNull && id2.IsNull)
      return collectValues(m_objProps1.TargetObject, m_objProps2.TargetObject);

    // ObjectIds if the targets are actually a database object and its not open
    return collectValuesAsObjectIds(id1, id2);
  }

  //*
  //* Returns whether the provider will return True based on the object it's receiving type wise.
  //* SubClass Enabled
  //*
  protected bool SupportSubclassesForValidity
  {
    set { m_supportSubclasses = value; }
    get { return m_supportSubclasses; }
  }

  //* Member data.
  //*
  private bool m_supportSubclasses;
}
