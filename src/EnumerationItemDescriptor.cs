using System.Xml.Serialization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.Aec.PropertyManagement;
//*
//* The EnumerationItemDescriptor class is used to hold a definition of an
//* item from an enumeration.  The Descriptor class maintains a list of these
//* items.
public class EnumerationItemDescriptor
{
  //*
  //* Protected member data.
  //*
  private string m_internalName = string.Empty;
  private string m_localName = string.Empty;
  private string m_localDescription = string.Empty;

  //*
  //* Constructors.
  //*
  public EnumerationItemDescriptor()
  {
  }

  //*
  //* Constructor.
  //*
  public EnumerationItemDescriptor(string name)
  {
    // Localization runs only through this constructor. The parameterless one, used by
    // XmlSerializer, leaves the local fields to be filled from the stored XML.
    m_internalName = name;
    initialize();
  }

  //*
  //* Returns true if the items are equivalent.
  //*
  public override bool Equals(object other)
  {
    // Equality rests on Name alone, so items whose localized text differs still compare equal.
    // GetHashCode follows the same rule so hashed lookups agree.
    if (other is EnumerationItemDescriptor)
    {
      EnumerationItemDescriptor o = other as EnumerationItemDescriptor;
      return (o.Name == Name);
    }
    return false;
  }

  //*
  //* Returns a hashcode based on the internal name.
  //*
  public override int GetHashCode()
  {
    return Name.GetHashCode();
  }

  //*
  //* Localizes the name and the description of the item where they are not set yet.
  //*
  protected void initialize()
  {
    // An empty internal name leaves both local fields empty.
    if (m_internalName.Length == 0)
      return;

    // Fields already set are kept, so localized text read from storage is never overwritten here.
    if (m_localDescription.Length == 0)
      m_localDescription = PropertyUtilities.localizeDescription(m_internalName, false, true);

    if (m_localName.Length == 0)
      m_localName = PropertyUtilities.localizeName(m_internalName, true);
  }

  //*************************************
  //* External properties
  //*************************************
  //* The name of the item, in English, as defined from the data.
  [XmlAttribute]
  public string Name
  {
    set
    {
      m_internalName = value;
    }

    get
    {
      return m_internalName;
    }
  }

  //*
  //* The localized name of the item.
  //*
  public string LocalName
  {
    set
    {
      m_localName = value;
    }

    get
    {
      return m_localName;
    }
  }

  //*
  //* The localized version of the descriptive text associated with the
  //* item.
  //*
  public string LocalDescription
  {
    set
    {
      m_localDescription = value;
    }

    get
    {
      return m_localDescription;
    }
  }
}
