/*
 * Describes an enum type so it can be stored as XML and shown with localized names. A descriptor
 * made from a Type lists the enum's members with buildItems, sorted by internal name, and read
 * loads a stored descriptor from the file chosen for a type. ToString maps an enum value,
 * including a comma-joined flags value, to local item names joined by the product culture's list
 * separator. The export validator and the separator are shared statics made on first use.
 */
using System.Collections;
using System.Text;
using System.Xml.Serialization;

namespace Autodesk.Aec.PropertyManagement;

public class EnumerationDescriptor : EnumerationItemDescriptor
{
  //*
  //* Protected member data
  //*
  protected Type m_type;
  private string m_fullName;
  private string m_namespace;
  private ArrayList m_enums = new ArrayList();

  //*
  //* Constructor
  //*
  public EnumerationDescriptor()
  : base("Undefined_enumeration")
  {
    m_namespace = "Undefined_namespace";
  }

  //*
  //* Constructor
  //*
  public EnumerationDescriptor(Type type)
  : base(type.Name)
  {
    m_type = type;
    m_fullName = type.FullName;
    m_namespace = type.Namespace;
  }



  //*
  //* Tells whether this type can be exported.
  //*
  private static ClassValidator m_validator = null;
  public static bool isExportable(Type type, ref string message)
  {
    // Creates the shared validator on the first call; if ClassValidator.initialize leaves it null,
    // every type is reported as not exportable.
    getValidator();

    if (m_validator == null)
      return false;
    return m_validator.isTypeExportable(type, ref message);
  }

  //*
  //* Returns the validator for the types that are export-able
  //*
  protected static void getValidator()
  {
    if (m_validator != null)
      return;

    ClassValidator.initialize(ref m_validator);
  }

  //*
  //* Reads the object from file.
  //*
  public static EnumerationDescriptor read(Type type)
  {
    using FileStream fs = new FileStream(PropertyUtilities.getStorageName(type), FileMode.Open, FileAccess.Read);

    // The type only picks the storage file, and FileMode.Open throws if that file is missing.
    XmlSerializer xs = new XmlSerializer(typeof(EnumerationDescriptor));
    EnumerationDescriptor result = (EnumerationDescriptor)xs.Deserialize(fs);
    fs.Close();
    return result;
  }

  //*
  //* Converts an enumeration value to a string.
  //*
  public string ToString(object value)
  {
    string result = value.ToString();
    char[] seps = new char[] { ',', ' ' };
    // Flags values print as names joined by ", ", so splitting on both characters gives one name
    // per set flag. Text made only of separators gives no names, and the method returns null.
    string[] intNames = result.Split(seps, StringSplitOptions.RemoveEmptyEntries);
    if (intNames.Length == 0)
      return null;

    for (int i = 0; i < intNames.Length; i++)
    {
      // Lookup is by internal name, and a name with no matching item keeps its original text.
      int nIndex = findMember(intNames[i]);
      if (nIndex >= 0)
      {
        EnumerationItemDescriptor item = Enumerations[nIndex] as EnumerationItemDescriptor;
        intNames[i] = item.LocalName;
      }
    }
    if (intNames.Length == 1)
      return intNames[0];
    else
    {
      // With two names and a ";" separator, the result is the first local name, then ";", a space
      // and the second local name.
      StringBuilder lst = new StringBuilder(intNames[0]);
      string separator = ListSeparator;
      for (int nName = 1; nName < intNames.Length; nName++)
      {
        lst.Append(separator);
        lst.Append(" ");
        lst.Append(intNames[nName]);
      }
      return lst.ToString();
    }
  }

  //*
  //* Builds a list of the members.
  //*
  public int buildItems()
  {
    // Descriptors from the parameterless constructor have no type here, so this throws for them.
    if (m_type == null)
      throw new InvalidOperationException();

    m_enums.Clear();
    string[] names = Enum.GetNames(m_type);
    foreach (var name in names)
    {
      m_enums.Add(new EnumerationItemDescriptor(name));
    }
    // Ordinal sort fixes the order by internal name, but findMember still searches the list
    // linearly.
    m_enums.Sort(new MyItemComparer());
    return m_enums.Count;
  }

  //*************************************
  //* External properties
  //*************************************
  public string FullName
  {
    set
    {
      m_fullName = value;
    }

    get
    {
      return m_fullName;
    }
  }

  [XmlAttribute]
  public string Namespace
  {
    set
    {
      m_namespace = value;
    }
    get
    {
      return m_namespace;
    }
  }

  [XmlArrayItem(typeof(EnumerationItemDescriptor))]
  public ArrayList Enumerations
  {
    set
    {
      m_enums = value;
    }

    get { return m_enums; }
  }




  //*
  //* Orders the items by their internal names.
  //*
  internal class MyItemComparer : IComparer
  {
    public int Compare(Object x, Object y)
    {
      EnumerationItemDescriptor d1 = (EnumerationItemDescriptor)x;
      EnumerationItemDescriptor d2 = (EnumerationItemDescriptor)y;
      // Ordinal comparison is case sensitive and culture independent, so "B" sorts before "a".
      return string.Compare(d1.Name, d2.Name, StringComparison.Ordinal);
    }
  }

  //*
  //* Returns the index of a particular member by it's internal name
  //*
  private int findMember(string name)
  {
    // This object was just created to find the member in the array
    // it's temporary and not intended for use as an actual enumeration item
    var temp = new EnumerationItemDescriptor(name);
    // IndexOf uses EnumerationItemDescriptor.Equals, which compares only Name, so this temporary
    // item matches the stored one.
    return m_enums.IndexOf(temp);
  }

  private static string m_separator;
  public static string ListSeparator
  {
    get
    {
      initializeSeparator();
      return m_separator;
    }
  }

  private static void initializeSeparator()
  {
    if (m_separator != null)
      return;
    // The separator comes from the culture for the running product's LCID, with user overrides on.
    // It is cached after the first call.
    var acadCulture = new System.Globalization.CultureInfo(Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.ProductLcid, true);
    m_separator = acadCulture.TextInfo.ListSeparator;
  }
}
