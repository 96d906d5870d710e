using System.Collections;

namespace Autodesk.Aec.PropertyManagement;
//*
//* <summary>
//* Factory that creates providers of a given type for objects of a given type
//* </summary>
//*
public abstract class _GPropertyProviderFactory<TPROVIDERTYPE, TOBJTYPE> : IPropertyProviderFactory
{
  //***********************************
  //* Constructors/Destructors
  //***********************************
  protected _GPropertyProviderFactory()
  {
    // Append is the collection behavior when none is given.
    m_behavior = PropertyCollectionBehaviorType.Append;
  }

  protected _GPropertyProviderFactory(PropertyCollectionBehaviorType behavior)
  {
    m_behavior = behavior;
  }


  //**********************************
  //* Method overridden from IPropertyProviderFactory
  //**********************************
  public virtual IPropertyProvider createProvider(object object1, object object2, IPropertyProvider parent)
  {
    if (object1 != null || object2 != null)
    {
      // One matching object is enough; the other may be null or of another type.
      if (isValid(object1) || isValid(object2))
      {
        // TPROVIDERTYPE needs a public constructor taking (object, object, IPropertyProvider) in
        // this order. Without one, Activator throws MissingMethodException, which is caught below,
        // and null is returned.
        object[] args = new object[3];
        args[0] = object1;
        args[1] = object2;
        args[2] = parent;
        IPropertyProvider provider = null;
        try
        {
          provider = Activator.CreateInstance(typeof(TPROVIDERTYPE), args) as IPropertyProvider;
        }
        catch (MissingMemberException)
        {

        }
        return provider;
      }
    }
    return null;
  }


  public virtual PropertyCollectionBehaviorType Behavior => m_behavior;


  //**********************************
  //*
  // Methods overridden from IPropertyProviderFactory
  //
  // Returns the types of objects this factory supports.
  //**********************************
  public virtual ArrayList SupportedTypes
  {
    get
    {
      var types = new ArrayList();
      // A new single-entry list is built on every call.
      types.Add(typeof(TOBJTYPE));
      return types;
    }
  }

  protected virtual bool isValid(object obj)
  {
    return isValid(obj, false);
  }


  //*
  //* Returns whether the object is supported by this factory
  //*
  //* obj - the object to check for validity
  //* supportSubclasses [in] - if this flag is true then any derived class from the supported type
  //*                           is also supported.
  protected bool isValid(object obj, bool supportSubclasses)
  {
    if (obj != null)
    {
      // By default only the exact runtime type matches. Derived types count only when
      // supportSubclasses is true.
      if (obj.GetType() == typeof(TOBJTYPE))
        return true;
      if (supportSubclasses)
        return obj.GetType().IsSubclassOf(typeof(TOBJTYPE));
    }
    return false;
  }

  private PropertyCollectionBehaviorType m_behavior;
}
