using System;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;

namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// Describes one reflected type: its derivation chain as full-name strings, a localized name
    /// and description, and two lists of property proxies. One list holds members declared by the
    /// type itself, the other holds members from its base types. Instances are XML-serialized, so
    /// the public properties with setters form the stored file format.
    /// </summary>
    public class ClassDescriptor
    {
        protected Type m_type;
        private LocalizableString m_localName = new LocalizableString("Undefined_class");
        protected ArrayList m_typeStrings;
        private LocalizableString m_localDescription = new LocalizableString();
        private string m_fullName;
        private ArrayList m_listLocalizableMethods = new ArrayList();
        private ArrayList m_listMethods = new ArrayList();
        private static ClassValidator m_validator = null;

        /// <summary>
        /// Orders proxies by member name with ordinal comparison, so the sorted order does not
        /// depend on the current culture.
        /// </summary>
        internal class MyMemberInfoComparer :
            IComparer
        {
            public int Compare(object x, object y)
            {
                return string.Compare(
                    ((PropertyProxy)x).Method,
                    ((PropertyProxy)y).Method,
                    StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Orders types by full name with ordinal comparison.
        /// </summary>
        internal class MyTypeComparer :
            IComparer
        {
            public int Compare(object x, object y)
            {
                return string.Compare(
                    ((Type)x).FullName,
                    ((Type)y).FullName,
                    StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Creates an empty class descriptor.
        /// </summary>
        public ClassDescriptor()
        {
        }

        /// <summary>
        /// Creates a class descriptor for the specified type, recording its type hierarchy and localized name.
        /// </summary>
        public ClassDescriptor(Type type)
        {
            m_type = type;
            getTypeStrings(type);
            m_fullName = type.FullName;
            m_localName = new LocalizableString(LocalizableString.localizeName(type.Name));
        }

        public string FullClassName
        {
            get
            {
                return m_fullName;
            }
            set
            {
                m_fullName = value;
            }
        }

        public LocalizableString LocalName
        {
            get
            {
                return m_localName;
            }
            set
            {
                m_localName = value;
            }
        }

        /// <summary>
        /// Returns localized name for API properties defined without local name.
        /// </summary>
        [XmlIgnore]
        public string LocalNameText
        {
            get
            {
                // Filled in on first read when no localized text exists, so m_type must be set by
                // then. A type named Wall yields "*Wall". The asterisk marks a name that has no
                // localized entry.
                if (m_localName.LocalText.Length == 0)
                    m_localName.LocalText = "*" + m_type.Name;
                return m_localName.LocalText;
            }
        }

        public LocalizableString LocalDescription
        {
            get
            {
                return m_localDescription;
            }
            set
            {
                m_localDescription = value;
            }
        }

        /// <summary>
        /// Property descriptors for properties declared by the described type itself.
        /// </summary>
        [XmlArrayItem(typeof(PropertyDescriptor))]
        public ArrayList LocalizableProperties
        {
            get
            {
                return m_listLocalizableMethods;
            }
            set
            {
                m_listLocalizableMethods = value;
            }
        }

        /// <summary>
        /// Default property descriptors for properties not otherwise specified.
        /// </summary>
        [XmlArrayItem(typeof(PropertyProxy))]
        public ArrayList DefaultProperties
        {
            get
            {
                return m_listMethods;
            }
            set
            {
                m_listMethods = value;
            }
        }

        /// <summary>
        /// Type string subset for the underlying class descriptor.
        /// </summary>
        [XmlArrayItem(typeof(string))]
        public ArrayList ClassDerivation
        {
            get
            {
                return m_typeStrings;
            }
            set
            {
                m_typeStrings = value;
            }
        }

        /// <summary>
        /// Specifies the .NET API type of this class descriptor.
        /// </summary>
        [XmlIgnore]
        public Type ClassType
        {
            get
            {
                return m_type;
            }
        }

        /// <summary>
        /// Builds the property descriptors of the type and its non-system base types.
        /// </summary>
        public int buildProperties()
        {
            // Throws InvalidOperationException for a descriptor created without a type.
            checkType();
            m_listMethods.Clear();
            m_listLocalizableMethods.Clear();
            // Walks from the described type up to, but not including, the first system type, so
            // members of system base types are never listed. Derived types are visited first, and
            // a proxy equal to one already listed is not added again.
            for (Type derivedType = m_type; !PropertyUtilities.isSystemType(derivedType); derivedType = derivedType.BaseType)
                buildProperties(derivedType, true);
            // Sorting afterwards makes both lists ordered by name, whatever order the hierarchy
            // was walked in.
            m_listMethods.Sort(new MyMemberInfoComparer());
            m_listLocalizableMethods.Sort(new MyMemberInfoComparer());
            // The count covers only DefaultProperties, not the members declared by the type
            // itself.
            return m_listMethods.Count;
        }

        /// <summary>
        /// Adds the allowed public members declared by the specified type.
        /// </summary>
        protected void buildProperties(Type type, bool Localize)
        {
            MemberInfo[] members = null;
            // Types whose full name contains "Interop" contribute no members at all.
            if (type.FullName.IndexOf("Interop", StringComparison.Ordinal) == -1)
            {
                members =
                    type.GetMembers(
                    BindingFlags.DeclaredOnly
                    | BindingFlags.Instance
                    | BindingFlags.Static
                    | BindingFlags.Public);
            }
            if (members == null)
                return;
            foreach (MemberInfo mi in members)
            {
                if (isAllowed(mi))
                {
                    PropertyProxy desc = null;
                    // With Localize set, members declared by m_type itself go to
                    // LocalizableProperties and inherited ones go to DefaultProperties. With
                    // Localize cleared, everything goes to DefaultProperties.
                    if (Localize && isLocalizable(mi))
                    {
                        desc = new PropertyDescriptor(mi);
                        if (findLocalizableMember(desc) == false)
                            m_listLocalizableMethods.Add(desc);
                    }
                    else
                    {
                        desc = new PropertyProxy(mi);
                        if (findMember(desc) == false)
                            m_listMethods.Add(desc);
                    }
                }
            }
        }

        /// <summary>
        /// Builds reflection data beginning with the derivations of the base class in derivation order.
        /// </summary>
        public void buildPropertiesStartingWithBaseClass()
        {
            checkType();
            m_listMethods.Clear();
            m_listLocalizableMethods.Clear();
            ArrayList list = new ArrayList();
            // The chain is collected from derived to base and then reversed, so base types are
            // processed first. Localize is false here, so LocalizableProperties stays empty.
            for (Type derivedType = m_type; !PropertyUtilities.isSystemType(derivedType); derivedType = derivedType.BaseType)
                list.Add(derivedType);
            list.Reverse();
            foreach (Type derivedType in list)
                buildProperties(derivedType, false);
            m_listMethods.Sort(new MyMemberInfoComparer());
        }

        /// <summary>
        /// Checks to ensure that the type is not null.
        /// </summary>
        protected void checkType()
        {
            if (m_type == null)
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Establishes whether the member is declared by the described type itself.
        /// </summary>
        protected bool isLocalizable(MemberInfo mi)
        {
            return mi.DeclaringType == m_type;
        }

        /// <summary>
        /// Uses a localizable property locator and specifies index of found instance.
        /// </summary>
        public int findLocalizableMember(MemberInfo mi)
        {
            return findMember(mi, m_listLocalizableMethods);
        }

        /// <summary>
        /// Uses a property locator and specifies index of found instance.
        /// </summary>
        public int findMember(MemberInfo mi)
        {
            return findMember(mi, m_listMethods);
        }

        /// <summary>
        /// Localizable property searcher, reports true if instance found, otherwise false.
        /// </summary>
        public bool findLocalizableMember(PropertyProxy desc)
        {
            return findMember(desc, m_listLocalizableMethods);
        }

        /// <summary>
        /// Property searcher, reports true if instance found, otherwise false.
        /// </summary>
        public bool findMember(PropertyProxy desc)
        {
            return findMember(desc, m_listMethods);
        }

        /// <summary>
        /// Specific localizable method locator.  Specifies index of found instance.
        /// </summary>
        public int findLocalizableMember(string name)
        {
            return findMember(name, m_listLocalizableMethods);
        }

        /// <summary>
        /// Specific method locator.  Specifies index of found instance.
        /// </summary>
        public int findMember(string name)
        {
            return findMember(name, m_listMethods);
        }

        private bool findMember(PropertyProxy desc,
            ArrayList list)
        {
            int index = list.IndexOf(desc);
            return index >= 0 ? true : false;
        }

        private int findMember(string name, ArrayList list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                PropertyProxy desc = list[i] as PropertyProxy;
                // Every entry must be a PropertyProxy; any other entry becomes null and throws on
                // the next line.
                if (desc.Method == name)
                    return i;
            }
            return -1;
        }

        private int findMember(MemberInfo mi,
            ArrayList list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                PropertyProxy desc = list[i] as PropertyProxy;
                // A match needs the same name and the proxy's declaring type somewhere in the
                // member's non-system declaring chain. Without the second test, a same-named
                // member of an unrelated type would match.
                if (desc.Method == mi.Name &&
                    isDerivedFrom(mi.DeclaringType, desc))
                    return i;
            }
            return -1;
        }

        protected bool isDerivedFrom(Type type, PropertyProxy prop)
        {
            return ClassValidator.isDerivedFrom(type, prop);
        }

        /// <summary>
        /// Determines whether the specified type is exportable according to the class validator.
        /// </summary>
        public static bool isExportable(Type type, ref string message)
        {
            getValidator();
            if (m_validator != null && m_validator.isTypeExportable(type, ref message))
                return true;
            return false;
        }

        /// <summary>
        /// AEC property specific allowable property verification for specified type.
        /// </summary>
        /// <param name="mi"></param>
        /// <returns></returns>
        protected bool isAllowed(System.Reflection.MemberInfo mi)
        {
            if (PropertyProxy.IsValid(mi))
            {
                getValidator();
                // With no validator loaded, every valid member is allowed.
                if (m_validator == null)
                    return true;
                int index = m_validator.findExcludedMember(mi);
                if (index < 0)
                    return true;
                PropertyProxy desc = m_validator.getExcludedMember(index);
                // An exclusion entry hides a member only when the type named in the entry appears
                // in the described type's non-system base chain.
                for (Type parentType = m_type; parentType != null; parentType = parentType.BaseType)
                {
                    if (PropertyUtilities.isSystemType(parentType))
                        break;
                    if (parentType.FullName == desc.DeclaringType)
                        return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Loads the class validator if it has not been loaded yet.
        /// </summary>
        protected static void getValidator()
        {
            // The validator is static and loaded once for all descriptors. Failures raised while
            // loading reach the caller.
            if (m_validator != null)
                return;
            ClassValidator.initialize(ref m_validator);
        }

        /// <summary>
        /// Specifies the storage name for the class descriptor.
        /// </summary>
        public string StorageName()
        {
            return PropertyUtilities.getStorageName(m_type);
        }

        /// <summary>
        /// Reads the stored class descriptor for the specified type.
        /// </summary>
        public static ClassDescriptor read(Type type)
        {
            // Throws when no stored file exists. ClassType is not serialized, so the type is
            // restored from the argument after reading.
            using FileStream file = new FileStream(
            PropertyUtilities.getStorageName(type),
                FileMode.Open,
                FileAccess.Read);
            XmlSerializer xs = new XmlSerializer(typeof(ClassDescriptor));
            ClassDescriptor desc = (ClassDescriptor)xs.Deserialize(file);
            desc.m_type = type;
            file.Close();
            return desc;
        }

        /// <summary>
        /// Builds type heirarchy for specified type.
        /// </summary>
        protected void getTypeStrings(Type type)
        {
            // Built only once. A list that is already set, for example one read from XML, is kept
            // as it is.
            if (m_typeStrings != null)
                return;
            m_typeStrings = new ArrayList();
            for (Type parentType = type; parentType != null; parentType = parentType.BaseType)
            {
                if (PropertyUtilities.isSystemType(parentType))
                    break;
                m_typeStrings.Add(parentType.FullName);
            }
        }

    }
}
