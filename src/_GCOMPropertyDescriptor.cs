/*
 * Describes one property of an AutoCAD database object whose value is read late-bound, by name,
 * from the object's COM counterpart. The descriptor is its own value provider, so getPropertyValue
 * answers value requests for objects of type TTYPE.
 */
using System.Reflection;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop.Common;

namespace Autodesk.Aec.PropertyManagement;

public class _GCOMPropertyDescriptor<TTYPE, TINTEROPTYPE> : SimplePropertyDescriptor, IPropertyValueProvider where TTYPE : DBObject

{
  //*
  //* Constructors
  //*
  public _GCOMPropertyDescriptor(string property, LocalizableString locName,
                               BuiltinType units, UserInterfaceEditorType editor)
  : this(property, locName)
  {
    UnitType = units;
    // Stores the editor as its enum member name.
    EditorType = Enum.GetName(typeof(UserInterfaceEditorType), editor);
  }

  public _GCOMPropertyDescriptor(string property, LocalizableString locName,
                               BuiltinType units, UserInterfaceEditorType editor,
                               bool ignoreExceptions)
    : this(property, locName)
  {
    UnitType = units;
    EditorType = Enum.GetName(typeof(UserInterfaceEditorType), editor);
    m_ignoreExceptions = ignoreExceptions;
  }

  public _GCOMPropertyDescriptor(string property, LocalizableString locName)
  {
    m_prop = property;
    // Makes this descriptor the source of its own values.
    ValueProvider = this;
    Name = property;
    DisplayName = locName.LocalText;
    Description = DisplayName;
  }

  public _GCOMPropertyDescriptor(string property, LocalizableString locName, bool ignoreExceptions)
  {
    m_prop = property;
    ValueProvider = this;
    Name = property;
    DisplayName = locName.LocalText;
    Description = DisplayName;
    m_ignoreExceptions = ignoreExceptions;
  }

  private _GCOMPropertyDescriptor() { }
  //*
  //* Methods...
  //*
  protected virtual object getValueInterop(IAcadObject acadObj)
  {
    // Does a late-bound get of the property whose name was given to the constructor. Derived
    // classes can override this to read the value another way.
    return acadObj.GetType().InvokeMember(Property, BindingFlags.GetProperty, null, acadObj, null);
  }

  //*
  //* Reads the property from a TTYPE object's COM object; any other object gives null. A failing
  //* read gives null when exceptions are ignored.
  //*
  public virtual object getPropertyValue(object obj)
  {
    if (!(obj is TTYPE))
      return null;
    // When exceptions are not ignored, the exception filter lets errors pass on untouched, so
    // callers see the original exception from the COM call.
    try
    {
      return getValueInterop(((TTYPE)obj).AcadObject);
    }
    catch when (m_ignoreExceptions)
    {
      return null;
    }
  }

  //*
  //* Returns the supported class type for the type of descriptor.
  //*
  public Type supportedClassType()
  {
    // Callers can use this to match the descriptor to objects, since only TTYPE instances produce
    // values.
    return typeof(TTYPE);
  }

  //*************************************
  //* Properties...
  //*************************************
  public string Property
  {
    get { return m_prop; }
  }

  //*
  //* Member data.
  //*
  private string m_prop;
  private bool m_ignoreExceptions;
}
