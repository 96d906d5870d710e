/*
 * Base for property sets tied to one type TTYPE. Construction names the set after that type, and
 * descriptors are added once, on first collection, and only when there is a target.
 */
using System.Collections;

namespace Autodesk.Aec.PropertyManagement;

public abstract class _GSimpleObjectProperties<TTYPE> : SimpleObjectProperties
{
  //
  // Methods overridden from the SimpleObjectProperties class
  //
  protected abstract string getLocalString();

  protected abstract void addPropertyDescriptors();


  //*
  //* Constructors.
  //*
  public _GSimpleObjectProperties()
  {
    // initialize calls overridable members from the base constructor, before a derived constructor
    // body runs, so overrides must not depend on that class's fields.
    initialize();
  }
  //*
  //* Constructor.
  //*
  public _GSimpleObjectProperties(object obj)
  : base(obj)
  {
    initialize();
  }
  //*
  //* Constructor.
  //*
  public _GSimpleObjectProperties(object obj, IObjectProperties parent)
  : base(obj, parent)
  {
    initialize();
  }

  protected virtual bool useParentName()
  {
    return false;
  }

  private void initialize()
  {
    ClassType = typeof(TTYPE);
    Name = ClassType.Name;

    if (useParentName() && Parent != null)
    {
      DisplayName = Parent.DisplayName;
    }
    else
    {
      DisplayName = getLocalString();
    }
  }

  public override void collectPropertyDescriptors()
  {
    if (m_properties != null)
      return;

    m_properties = new ArrayList();
    // With no target the list stays empty, and later calls return at once while the list is
    // non-null.
    if (TargetObject == null)
      return;

    addPropertyDescriptors();
  }
}
