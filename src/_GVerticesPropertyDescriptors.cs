/*
 * Three vertex descriptors read points from an object by reflection, so one class serves any type
 * that exposes the right members. Two of them ask a count property for the number of vertices and
 * call a per-index method once per index, passing int or short indices. The third calls a method
 * that returns an enumerator of Point3d and walks it. Member names start with default values and
 * can be changed through the public properties. Reflection and AutoCAD errors end collection, and
 * the points gathered so far are returned.
 */
using System.Reflection;

namespace Autodesk.Aec.PropertyManagement;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

// NOTES:
//
// For short/int vertices use _GGetVerticesPropertyDescriptorShort<TTYPE>/int
// For different sequence interfaces use _GEnumVerticesPropertyDescriptor<TTYPE>

public class _GGetVerticesPropertyDescriptorInt<TTYPE> : _GVerticesPropertyDescriptor<TTYPE>
{
  protected override Point3dCollection getVertices(TTYPE tObj)
  {
    // NOTE: Null objects not currently supported.
    if (tObj == null)
      return null;
    var points = new Point3dCollection();
    try
    {
      Type type = tObj.GetType();
      // If this property doesn't exist, it shouldn't
      // cause the property box to start puking.
      int count = int.MaxValue;
      // If the count property is missing, count stays at int.MaxValue, and the loop runs until
      // VertexAt throws. The outer catch then ends it with the points read so far.
      try
      {
        count = (int)type.InvokeMember(MethodNum, BindingFlags.GetProperty, null, tObj, null);
      }
      catch (MissingMethodException)
      {
      }

      for (int i = 0; i < count; i++)
      {
        object[] args = new object[] { i };
        // Each index is boxed as an int, so the called method must take an int. An object with 4
        // vertices gets calls for indices 0 to 3.
        object result = type.InvokeMember(MethodGet, BindingFlags.InvokeMethod, null, tObj, args);
        // A null result skips that index without stopping the loop.
        if (null != result)
        {
          points.Add((Point3d)result);
        }
      }
    }
    catch (MissingMethodException)
    {
    }
    catch (TargetInvocationException)
    {
    }
    catch (Autodesk.AutoCAD.Runtime.Exception)
    {
    }

    return points;
  }

  //*
  //* Constructors.
  //*
  public _GGetVerticesPropertyDescriptorInt(string name, LocalizableString locName,
                                          BuiltinType type, UserInterfaceEditorType editor)
  : base(name, locName, type, editor)
  {
    MethodNum = "NumberOfVertices";
    MethodGet = "VertexAt";
  }
  public _GGetVerticesPropertyDescriptorInt(string name, LocalizableString locName)
  : base(name, locName)
  {
    MethodNum = "NumberOfVertices";
    MethodGet = "VertexAt";
  }

  private _GGetVerticesPropertyDescriptorInt()
  : base("Dummy", new LocalizableString("Dummy"))
  {
    MethodNum = "NumberOfVertices";
    MethodGet = "VertexAt";
  }

  /// <summary>
  /// These are the names of the count property and the per-index method. Set them to read objects
  /// that use other member names.
  /// </summary>
  public string MethodNum
  {
    get { return m_strMethodNum; }
    set { m_strMethodNum = value; }
  }
  public string MethodGet
  {
    get { return m_strMethodGet; }
    set { m_strMethodGet = value; }
  }
  private string m_strMethodNum;
  private string m_strMethodGet;
}

public class _GGetVerticesPropertyDescriptorShort<TTYPE> : _GVerticesPropertyDescriptor<TTYPE>
{
  protected override Point3dCollection getVertices(TTYPE tObj)
  {
    // NOTE: Null objects not currently supported.
    if (tObj == null)
      return null;
    var points = new Point3dCollection();
    try
    {
      Type type = tObj.GetType();
      // If this property doesn't exist, it shouldn't
      // cause the property box to start puking.
      short count = Int16.MaxValue;
      try
      {
        // The count must come back as a boxed short. When the property is missing, the loop bound
        // is Int16.MaxValue.
        count = (short)type.InvokeMember(MethodNum, BindingFlags.GetProperty, null, tObj, null);
      }
      catch (MissingMethodException)
      {
      }

      for (short i = 0; i < count; i++)
      {
        // Indices are passed as short, to match methods that take a short vertex index.
        object[] args = new object[] { i };
        object result = type.InvokeMember(MethodGet, BindingFlags.InvokeMethod, null, tObj, args);
        if (null != result)
        {
          points.Add((Point3d)result);
        }
      }
    }
    catch (MissingMethodException)
    {
    }
    catch (TargetInvocationException)
    {
    }
    catch (Autodesk.AutoCAD.Runtime.Exception)
    {
    }

    return points;
  }

  //*
  //* Constructors.
  //*
  public _GGetVerticesPropertyDescriptorShort(string name, LocalizableString locName,
                                            BuiltinType type, UserInterfaceEditorType editor)
  : base(name, locName, type, editor)
  {
    MethodNum = "NumberOfVertices";
    MethodGet = "VertexAt";
  }
  public _GGetVerticesPropertyDescriptorShort(string name, LocalizableString locName)
  : base(name, locName)
  {
    MethodNum = "NumberOfVertices";
    MethodGet = "VertexAt";
  }

  private _GGetVerticesPropertyDescriptorShort()
  : base("Dummy", new LocalizableString("Dummy"))
  {
    MethodNum = "NumberOfVertices";
    MethodGet = "VertexAt";
  }

  public string MethodNum
  {
    get { return m_strMethodNum; }
    set { m_strMethodNum = value; }
  }
  public string MethodGet
  {
    get { return m_strMethodGet; }
    set { m_strMethodGet = value; }
  }
  private string m_strMethodNum;
  private string m_strMethodGet;
}

//*
//* Collects the vertices by walking the enumerator returned from the object.
//*
public class _GEnumVerticesPropertyDescriptor<TTYPE> : _GVerticesPropertyDescriptor<TTYPE>
{
  //*************************************
  //* Protected Methods
  //*************************************
  protected override Point3dCollection getVertices(TTYPE tObj)
  {
    // NOTE: Null objects not currently supported.
    if (tObj == null)
      return null;

    var points = new Point3dCollection();
    try
    {
      // Method is invoked with no arguments, and its result must be an IEnumerator of Point3d. Any
      // other result, or any error, is swallowed by the catch, which leaves an empty or partial
      // list.
      var result = tObj.GetType().InvokeMember(m_strMethod, BindingFlags.InvokeMethod, null, tObj, null);
      if (result != null)
      {
        // both pline and pline3d...
        var enumerator1 = (IEnumerator<Autodesk.AutoCAD.Geometry.Point3d>)result;
        if (enumerator1 != null)
          while (enumerator1.MoveNext())
          {
            points.Add(enumerator1.Current);
          }

        // The enumerator is passed to disposeOfObject once it has been walked. If walking throws,
        // this step is skipped.
        PropertyUtilities.disposeOfObject(result);
      }
    }
    catch
    {
    }

    return points;
  }

  //*
  //* Constructors.
  //*
  public _GEnumVerticesPropertyDescriptor(string name, LocalizableString locName, BuiltinType type, UserInterfaceEditorType editor) : base(name, locName, type, editor)

  {
    // This is the default method name. Change it through Method for objects that expose their
    // vertices under another name.
    m_strMethod = "GetEnumerator";
  }

  public _GEnumVerticesPropertyDescriptor(string name, LocalizableString locName) : base(name, locName)
  {
    m_strMethod = "GetEnumerator";
  }

  private _GEnumVerticesPropertyDescriptor() : base("Dummy", new LocalizableString("Dummy"))
  {
    m_strMethod = "GetEnumerator";
  }

  //*
  //* Properties.
  //*
  public string Method { get { return m_strMethod; } set { m_strMethod = value; } }

  //*
  //* Member.
  //*
  private string m_strMethod;
}
