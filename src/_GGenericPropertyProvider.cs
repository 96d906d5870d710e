/*
 * Compares two values of type TOBJECT for the provider. It tries the type's == operator first and
 * then Equals, and finds both by reflection.
 */
using System.Reflection;

namespace Autodesk.Aec.PropertyManagement;

public class _GGenericPropertyProvider<TOBJECT> : GenericPropertyProvider
{
  private _GGenericPropertyProvider()
  {
  }

  public _GGenericPropertyProvider(object obj1, object obj2,
           IPropertyProvider parentProvider) : base(obj1, obj2, parentProvider)
  {
  }

  public override bool arePropertiesEquivalent()
  {
    object value1 = objectAt(0);
    object value2 = objectAt(1);

    // Two nulls count as equal. One null, or a value of another type, does not.
    if (value1 == null && value2 == null)
      return true;
    if ((value1 == null) || (value2 == null))
      return false;

    if (!(value1 is TOBJECT))
      return false;
    if (!(value2 is TOBJECT))
      return false;

    TOBJECT t1 = (TOBJECT)value1;
    TOBJECT t2 = (TOBJECT)value2;

    try
    {
      object[] obs = new object[] { t1, t2 };
      // Types without an == operator, such as a boxed int, throw MissingMethodException here and
      // fall through to Equals.
      return (bool)t1.GetType().InvokeMember("op_Equality", BindingFlags.InvokeMethod, null, t1, obs);
    }
    catch (MissingMethodException)
    {
    }

    try
    {
      object[] obs = new object[] { t2 };
      return (bool)t1.GetType().InvokeMember("Equals", BindingFlags.InvokeMethod, null, t1, obs);
    }
    catch (MissingMethodException)
    {
    }
    return false;
  }
}
