namespace Autodesk.Aec.PropertyManagement;

/// <summary>
/// Property holder that keeps an arbitrary object directly as its target.
/// </summary>
public class GenericObjectProperties : PropertiesBase
{
  //*************************************
  //* Members/Properties...
  //*************************************
  private object m_obj;

  //*
  //* Constructors.
  //*
  public GenericObjectProperties()
  {
  }

  //*
  //* Constructor.
  //*
  public GenericObjectProperties(object obj)
  {
    m_obj = obj;
  }

  //*
  //* Constructor.
  //*
  public GenericObjectProperties(object obj, IObjectProperties parent)
  : base(parent)
  {
    m_obj = obj;
  }

  //*
  //* Retrieves the possible types of the AutoCAD Objects we're dealing 
  //* with and cast it down using the available typing from the AutoCAD SDK.
  //*
  public override void getTypes()
  {
    getTypes(m_obj, ref m_types);
  }

  //*
  //* Collects the property values from the helper object's target.
  //*
  public override bool collectValues() => collectValues(m_obj);


  //*
  //* Returns whether the helper object's target is null.
  //*
  //* NOTE: It's not purpose-named "isObjectCollectionNull" because it's also called internally in hasPropertyInstanceCollection()
  //*
  public override bool isObjectNull() => m_obj == null;


  protected override object getTargetObject() => m_obj;


  protected override void setTargetObject(object obj) => m_obj = obj;


  /// <summary>
  /// Returns null for a null sub-object, and a null name becomes empty. Unlike the constructors,
  /// this collects properties immediately.
  /// </summary>
  internal static GenericObjectProperties createProperties(object subObject, string strName, PropertiesBase parent)
  {
    if (subObject == null)
      return null;

    var props = new GenericObjectProperties(subObject, parent)
    {
      Name = strName ?? string.Empty
    };

    props.collectProperties();
    return props;
  }
}
