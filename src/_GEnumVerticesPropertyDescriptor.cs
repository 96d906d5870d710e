/*
 * Reads vertex positions of an object whose vertices are separate database records. A
 * parameterless method, named by Method and defaulting to GetEnumerator, is invoked by reflection,
 * and its enumerator is drained into ids. Each id is opened read-only in its own transaction, and
 * records of TRECTYPE contribute their Position property. A failing record is aborted and skipped,
 * while a failure before the loop yields an empty collection.
 */
using System;
using System.Collections;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

#pragma warning disable 1591

namespace Autodesk.Aec.PropertyManagement
{
  public class _GEnumVerticesPropertyDescriptor<TTYPE,TRECTYPE>
    : _GVerticesPropertyDescriptor<TTYPE>
  {
    private string m_strMethod;

    public _GEnumVerticesPropertyDescriptor(
      string name, LocalizableString locName, BuiltinType type, UserInterfaceEditorType editor
    ) : base(name, locName, type, editor)
    {
      m_strMethod = "GetEnumerator";
    }

    public _GEnumVerticesPropertyDescriptor(
      string name, LocalizableString locName
    ) : base (name, locName)
    {
      m_strMethod = "GetEnumerator";
    }

    private _GEnumVerticesPropertyDescriptor()
    : base ("Dummy", new LocalizableString ("Dummy"))
    {
      m_strMethod = "GetEnumerator";
    }

    protected override Point3dCollection getVertices (TTYPE tObj)
    {
      // A null object returns null, unlike an object with no vertices, which returns an empty
      // collection.
      if (tObj == null)
        return null;

      Point3dCollection verts = new Point3dCollection ();
      object result = null;
      try
      {
        result =
          tObj.GetType ().InvokeMember (
            this.m_strMethod,
            System.Reflection.BindingFlags.InvokeMethod,
            null,
            tObj,
            null
          );

        if (result != null)
        {
          // A result that is not an IEnumerator throws InvalidCastException here; the outer
          // handler catches it and disposes the result, and verts is returned empty.
          IEnumerator etor = (IEnumerator)result;
          if (etor != null)
          {
            // All ids are gathered before any record is opened, so the enumeration finishes before
            // the first transaction starts.
            ObjectIdCollection ids = new ObjectIdCollection ();
            while (etor.MoveNext ())
            {
              ids.Add((ObjectId)etor.Current);
            }

            try
            {
              foreach (ObjectId id in ids)
              {
                TransactionManager transMngr = null;
                Transaction trans = null;
                object obj = null;
                try
                {
                  transMngr = PropertyUtilities.getTransactionManager (id);
                  trans = PropertyUtilities.startTransaction (transMngr);

                  obj = transMngr.GetObject (id, OpenMode.ForRead);
                  if (obj is TRECTYPE)
                  {
                    TRECTYPE rec = (TRECTYPE)obj;
                    // Position is read by reflection and unboxed as Point3d. A record lacking that
                    // property, or holding another value type, ends in one of the catches below
                    // and is skipped without stopping the loop.
                    verts.Add ((Point3d)rec.GetType ().InvokeMember ("Position",
                      System.Reflection.BindingFlags.GetProperty, null, obj, null));
                  }

                  PropertyUtilities.commit (trans);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception )
                {
                  PropertyUtilities.abort (trans);
                }
                catch (MissingMethodException )
                {
                  PropertyUtilities.abort (trans);
                }
                catch (InvalidCastException )
                {
                  PropertyUtilities.abort (trans);
                }
                finally
                {
                  PropertyUtilities.dispose (trans);
                }
              }
            }
            catch (System.Exception)
            {
            }
          }

          // try to clean up.
          PropertyUtilities.disposeOfObject(result);
        }
      }
      catch (System.Exception)
      {
        PropertyUtilities.disposeOfObject(result);
      }

      return verts;
    }

    public string Method
    {
      get { return this.m_strMethod; }
      set { this.m_strMethod = value; }
    }
  }
}
