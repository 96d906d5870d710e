using System;
using System.Collections;
using System.Xml.Serialization;

namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// A namespace descriptor describes a domain of include and exclude types.  Specified include types describe the 
    /// starting and derivative points where allowable properties should be found.  Exclude types define explicit exclusions for
    /// properties declared commonly to a specific namespace.
    /// </summary>
    public class NamespaceDescriptor
    {
        private string m_namespace;
        private ArrayList m_includeTypes = new ArrayList();
        private ArrayList m_excludeTypes = new ArrayList();

        /// <summary>
        /// A namespace descriptor describes a domain of include and exclude types.  Specified include types describe the 
        /// starting and derivative points where allowable properties should be found.  Exclude types define explicit exclusions for
        /// properties declared commonly to a specific namespace.
        /// </summary>
        public NamespaceDescriptor()
        {
            // Used by XML deserialization; the Namespace attribute overwrites this value when
            // present.
            m_namespace = "Undefined_namespace";
        }

        /// <summary>
        /// A namespace descriptor describes a domain of include and exclude types.  Specified include types describe the 
        /// starting and derivative points where allowable properties should be found.  Exclude types define explicit exclusions for
        /// properties declared commonly to a specific namespace.
        /// </summary>
        public NamespaceDescriptor(string nameSpace)
        {
            m_namespace = nameSpace;
        }

        /// <summary>
        /// Gets or sets the namespace associated with the instance of the object.
        /// </summary>
        [XmlAttribute]
        public string Namespace
        {
            get
            {
                return m_namespace;
            }
            set
            {
                m_namespace = value;
            }
        }

        /// <summary>
        /// Reference array to fully qualified derivative type strings, provided to the namespace
        /// descriptor as an array list intended to be initialized from an XML file. <see
        /// cref="ClassValidator"/> for explanation of how inclusion types are applied to filter
        /// allowed properties.
        /// </summary>
        [XmlArrayItem(typeof(string))]
        public ArrayList IncludeDerivedTypes
        {
            get
            {
                return m_includeTypes;
            }
            set
            {
                m_includeTypes = value;
            }
        }

        /// <summary>
        /// Reference array to fully qualified derivative type strings, provided to the namespace
        /// descriptor as an array list intended to be initialized from an XML file. <see
        /// cref="ClassValidator"/> for explanation of how exclusion types are applied
        /// to filter allowed properties.
        /// </summary>
        [XmlArrayItem(typeof(string))]
        public ArrayList ExcludeDerivedTypes
        {
            get
            {
                return m_excludeTypes;
            }
            set
            {
                m_excludeTypes = value;
            }
        }

        /// <summary>
        /// Determines whether a particular type is allowed based on the namespace descriptor filters.
        /// </summary>
        public bool IsAllowed(Type type)
        {
            // All three tests must pass, so an exclude match overrides any include match. With an
            // empty include list, no type is allowed.
            return IsInNamespace(type) &&
                IsDerivedIncludeType(type) &&
                !IsDerivedExcludeType(type);
        }

        /// <summary>
        /// Determines whether the type descriptor is contained within the specified namespace.
        /// </summary>
        public bool IsInNamespace(Type type)
        {
            return IsInNamespace(type.FullName);
        }

        /// <summary>
        /// Determines whether a particular namespace descriptor is contained within the specified
        /// namespace.  For instance, Autodesk.Aec.DatabaseServices.Geo would wind up in
        /// the DatabaseServices namespace in a .NET context.
        /// </summary>
        public bool IsInNamespace(string fullname)
        {
            // Matches any dot-separated segment, not only a prefix, and the match is
            // case-sensitive. "A.B.Geometry.C" matches "Geometry", but "A.GeometryX" does not.
            string[] split = fullname.Split('.');
            foreach (string s in split)
            {
                if (s == m_namespace)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether a type is a derivative of any matching type as specified in the namespace descriptor.
        /// Include and exclude derivative types are defined in these property methods, see <see cref="ClassValidator"/>.
        /// </summary>
        public bool IsDerivedIncludeType(Type type)
        {
            int index = findType(type, m_includeTypes);
            return index >= 0 ? true : false;
        }

        /// <summary>
        /// Determines whether a type is a derivative of any excluded types as specified in the namespace descriptor.
        /// Include and exclude derivative types are defined in these property methods, see <see cref="ClassValidator"/>.
        /// </summary>
        public bool IsDerivedExcludeType(Type type)
        {
            int index = findType(type, m_excludeTypes);
            return index >= 0 ? true : false;
        }

        /// <summary>
        /// Adds an explicit include type to the namespace descriptor.
        /// </summary>
        public bool AddIncludeType(Type type)
        {
            return AddIncludeType(type.FullName);
        }

        /// <summary>
        /// Adds a fully qualified type string to the include type list of the namespace descriptor.
        /// </summary>
        public bool AddIncludeType(string fullname)
        {
            return AddType(fullname, m_includeTypes);
        }

        /// <summary>
        /// Removes an included type represented by a .NET Type from the namespace descriptor.
        /// </summary>
        public bool RemoveIncludeType(Type type)
        {
            return RemoveIncludeType(type.FullName);
        }

        /// <summary>
        /// Removes an included type represented by a fully qualified name from the namespace descriptor.
        /// </summary>
        public bool RemoveIncludeType(string fullname)
        {
            return RemoveType(fullname, m_includeTypes);
        }

        /// <summary>
        /// Adds an explicit exclude type to the namespace descriptor.
        /// </summary>
        public bool AddExcludeType(Type type)
        {
            return AddExcludeType(type.FullName);
        }

        /// <summary>
        /// Adds a fully qualified type string to the exclude type list of the namespace descriptor.
        /// </summary>
        public bool AddExcludeType(string fullname)
        {
            return AddType(fullname, m_excludeTypes);
        }

        /// <summary>
        /// Removes an excluded type represented by a .NET Type from the namespace descriptor.
        /// </summary>
        public bool RemoveExcludeType(Type type)
        {
            return RemoveExcludeType(type.FullName);
        }

        /// <summary>
        /// Removes an excluded type represented by a fully qualified name from the namespace descriptor.
        /// </summary>
        public bool RemoveExcludeType(string fullname)
        {
            return RemoveType(fullname, m_excludeTypes);
        }

        /// <summary>
        /// Searches for and adds a new type to the specified list, ensuring that redundant types are not
        /// instantiated.
        /// </summary>
        protected bool AddType(string fullname, ArrayList list)
        {
            // Exact string comparison. A duplicate is not added again, and false is returned.
            // Lists read from XML are not checked this way and may contain repeats.
            for (int i = 0; i < list.Count; i++)
            {
                string typeString = list[i] as string;
                if (typeString == fullname)
                    return false;
            }
            list.Add(fullname);
            return true;
        }

        /// <summary>
        /// Removes a type from the specified list.
        /// </summary>
        protected bool RemoveType(string fullname, ArrayList list)
        {
            // Removes only the first matching entry.
            for (int i = 0; i < list.Count; i++)
            {
                string typeString = list[i] as string;
                if (typeString == fullname)
                {
                    list.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds that index of an include or exclude type as specified.
        /// </summary>
        private int findType(Type type, ArrayList list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                string typeString = list[i] as string;
                // The index of the first listed name that the type derives from is returned, so
                // list order decides which entry is reported.
                if (isDerivedFrom(type, typeString))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Performs type specific checking.
        /// </summary>
        protected bool isDerivedFrom(Type type, string fullName)
        {
            // Includes the type itself and compares by full name. Unlike ClassValidator's name
            // check, it does not stop at system types, so an include entry of "System.Enum"
            // matches every enumeration.
            for (Type parentType = type;
                parentType != null;
                parentType = parentType.BaseType)
            {
                if (parentType.FullName == fullName)
                    return true;
            }
            return false;
        }

    }
}
