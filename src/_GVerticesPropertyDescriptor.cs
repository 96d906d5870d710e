/*
 * Base for descriptors whose value is the vertex list of a TTYPE object. Derived classes supply
 * getVertices, and the descriptor answers its own value requests.
 */
using System;
using System.ComponentModel;
using Autodesk.AutoCAD.Geometry;

#pragma warning disable 1591

namespace Autodesk.Aec.PropertyManagement
{
  public abstract class _GVerticesPropertyDescriptor<TTYPE>
    : SimplePropertyDescriptor, IPropertyValueProvider
  {
    protected abstract Point3dCollection getVertices (TTYPE tObj);

    public _GVerticesPropertyDescriptor(
      string name, LocalizableString locName, BuiltinType type, UserInterfaceEditorType editor
    )
    {
      this.ValueProvider = this;
      this.Name = name;
      this.DisplayName = locName.LocalText;
      this.Description = this.DisplayName;
      this.UnitType = type;
      // The editor kind is stored as its enum member name. The short constructor uses unitless
      // values and an unspecified editor.
      this.EditorType = System.Enum.GetName (typeof (UserInterfaceEditorType), editor);
    }

    public _GVerticesPropertyDescriptor(
      string name, LocalizableString locName
    ) : this (name, locName, BuiltinType.Unitless, UserInterfaceEditorType.Unspecified)
    {
    }

    /// <summary>
    /// Objects of other types, and null, give null rather than an empty collection.
    /// </summary>
    public virtual object getPropertyValue (object obj)
    {
      // first, let's validate the type.
      if (!(obj is TTYPE)) return null;
      TTYPE tObj = (TTYPE)obj;
      if (tObj == null) return null;
      return getVertices (tObj);
    }

    public System.Type supportedClassType()
    {
	    return typeof(TTYPE);
    }
  }
}
