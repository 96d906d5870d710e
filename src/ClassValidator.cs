using System;
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;

namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// The ClassValidator contains the rules, type, and comparative definitions for building class descriptors.  
    /// Namespace descriptors describe and define a particular domain namespace, and include the logic to build and validate 
    /// inclusion and exclusion properties, dynamic properties, and sub-properties.  The concrete class validator class defines 
    /// a list of include and exclude filters in accordance with the desires of the application developer.
    /// </summary>
    public class ClassValidator
    {
        private ArrayList m_namespaces = new ArrayList();
        /// <summary>
        /// Static, so it is shared by every validator. Setting it on any instance, or deserializing
        /// a validator file, replaces it for all of them.
        /// </summary>
        private static ClassDescriptor m_excludedProperties = null;

        /// <summary>
        /// The ClassValidator contains the rules, type, and comparative definitions for building class descriptors.  
        /// Namespace descriptors describe and define a particular domain namespace, and include the logic to build and validate 
        /// inclusion and exclusion properties, dynamic properties, and sub-properties.  The concrete class validator class defines 
        /// a list of include and exclude filters in accordance with the desires of the application developer.
        /// </summary>
        public ClassValidator()
        {
        }

        /// <summary>
        /// Excluded properties for a specified class descriptor.
        /// </summary>
        public ClassDescriptor ExcludedProperties
        {
            get
            {
                return m_excludedProperties;
            }
            set
            {
                m_excludedProperties = value;
            }
        }

        /// <summary>
        /// Class dictionary of namespaces.
        /// </summary>
        [XmlArrayItem(typeof(NamespaceDescriptor))]
        public ArrayList Namespaces
        {
            get
            {
                return m_namespaces;
            }
            set
            {
                m_namespaces = value;
            }
        }

        /// <summary>
        /// Builds the excluded properties starting with the base class.
        /// </summary>
        public void buildPropertiesStartingWithBaseClass()
        {
            // ExcludedProperties must have been set first, or this throws NullReferenceException.
            m_excludedProperties.buildPropertiesStartingWithBaseClass();
        }

        /// <summary>
        /// Gets the excluded member by known index. 
        /// </summary>
        public PropertyProxy getExcludedMember(int nIndex)
        {
            return m_excludedProperties.DefaultProperties[nIndex] as PropertyProxy;
        }

        /// <summary>
        /// Finds property proxy as specified in the excluded members property of the class descriptor, 
        /// as specified by a reflection information object.
        /// </summary>
        public int findExcludedMember(MemberInfo mi)
        {
            return m_excludedProperties.findMember(mi);
        }

        /// <summary>
        /// Finds property proxy as specified in the excluded members property of the class descriptor, 
        /// as specified by a property proxy.
        /// </summary>
        public bool findExcludedMember(PropertyProxy desc)
        {
            return m_excludedProperties.findMember(desc);
        }

        /// <summary>
        /// Finds property proxy as specified in the excluded members property of the class descriptor, 
        /// as specified by a method name.
        /// </summary>
        public int findExcludedMember(string name)
        {
            return m_excludedProperties.findMember(name);
        }

        /// <summary>
        /// Determines whether the type or one of its non-system base types declares the specified property.
        /// </summary>
        public static bool isDerivedFrom(Type type, PropertyProxy prop)
        {
            // Compares by full-name strings and stops at the first system type, so system base
            // types never match.
            for (Type parentType = type;
                parentType != null;
                parentType = parentType.BaseType)
            {
                if (PropertyUtilities.isSystemType(parentType))
                    break;
                if (parentType.FullName == prop.DeclaringType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the runtime type of the specified object derives from the target type.
        /// </summary>
        public static bool isDerivedFrom(object obj, Type targetType)
        {
            if (targetType == null)
                throw new ArgumentNullException();
            if (obj == null)
                return false;
            return isDerivedFrom(obj.GetType(), targetType);
        }

        /// <summary>
        /// Specifies whether the sister type is a runtime parent of the specified type.
        /// </summary>
        public static bool isDerivedFrom(Type type, Type targetType)
        {
            if (targetType == null)
                throw new ArgumentNullException();
            if (type == null)
                return false;
            // The type itself counts as derived from itself. Comparison is by Type identity, not
            // by name.
            for (Type parentType = type;
                parentType != null;
                parentType = parentType.BaseType)
            {
                if (parentType == targetType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Specifies whether the type specified is derived from a certain target type.
        /// </summary>
        public static bool isDerivedFrom(Type type, string fullNameOfTargetType)
        {
            if (fullNameOfTargetType == null)
                throw new ArgumentNullException();
            if (type == null)
                return false;
            Type startType = type;
            while (startType != null)
            {
                if (startType.FullName == fullNameOfTargetType)
                    return true;
                startType = startType.BaseType;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the type is exportable according to the namespace filters.
        /// </summary>
        public bool isTypeExportable(Type type, ref string message)
        {
            // Checks run in order: null and visibility, then the first matching namespace, then
            // that namespace's filters. message holds the reason from the last check reached.
            if (!isExportable(type, ref message))
                return false;
            NamespaceDescriptor desc = getNamespace(type.FullName);
            if (desc == null)
            {
                message = String.Format("Skipping {0} - invalid namespace\n", type.Name);
                return false;
            }
            bool allowed = desc.IsAllowed(type);
            if (!allowed)
            {
                message = String.Format("Skipping {0} - not allowed for namespace {1}\n", type.Name,
                    desc.Namespace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether a type is non-null and visible.
        /// </summary>
        public bool isExportable(Type type, ref string message)
        {
            if (type == null)
            {
                message = "Skipping type - is null\n";
                return false;
            }
            if (type.IsVisible == false)
            {
                message = String.Format("Skipping {0} - not visible\n", type.Name);
                return false;
            }
            // message is set on success as well, so callers can log every type.
            message = String.Format("Documenting {0}...\n", type.Name);
            return true;
        }

        /// <summary>
        /// Determines whether a type is an enumeration type.
        /// </summary>
        public static bool isEnumeration(Type type)
        {
            return type.IsEnum;
        }

        /// <summary>
        /// Determines whether or not a meber is eligible / exportable for the framework.
        /// </summary>
        public static bool IsValid(MemberInfo mi)
        {
            // Only readable properties qualify. Fields, methods, events and write-only properties
            // are rejected.
            MemberTypes mt = mi.MemberType;
            switch (mt)
            {
                case MemberTypes.Property:
                    PropertyInfo pi = mi as PropertyInfo;
                    if (pi.CanRead)
                        return true;
                    break;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Determines whether or not a property is allowable by the framework IO / filters.
        /// </summary>
        protected bool isAllowed(System.Reflection.MemberInfo mi)
        {
            if (IsValid(mi))
            {
                int index = m_excludedProperties.findMember(mi);
                if (index < 0)
                    return true;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Gets the matching namespace descriptor for the specified full name.
        /// </summary>
        protected NamespaceDescriptor getNamespace(string fullname)
        {
            // The first descriptor in list order wins. For example,
            // "Autodesk.Aec.DatabaseServices.Geo" matches the "DatabaseServices" descriptor
            // because one of its segments equals that name.
            foreach (NamespaceDescriptor nsd in m_namespaces)
            {
                if (nsd.IsInNamespace(fullname))
                    return nsd;
            }
            return null;
        }

        /// <summary>
        /// Writes a sample class validator file built from the specified types.
        /// </summary>
        public static void writeClassValidator(System.Type[] types)
        {
            Type type = null;
            foreach (Type t in types)
            {
                // The sample exclusion list is built from this one type. If it is absent from the
                // array, InvalidOperationException is thrown.
                if (t.FullName == "Autodesk.Aec.DatabaseServices.Geo")
                {
                    type = t;
                    break;
                }
            }
            if (type == null)
                throw new InvalidOperationException();

            // Replaces the shared static exclusion list, which affects every existing validator
            // too.
            m_excludedProperties = new ClassDescriptor(type);
            m_excludedProperties.buildPropertiesStartingWithBaseClass();

            NamespaceDescriptor dbsvc = new NamespaceDescriptor("DatabaseServices");
            dbsvc.AddIncludeType("Autodesk.AutoCAD.Runtime.RXObject");
            dbsvc.AddIncludeType("System.Enum");
            dbsvc.AddExcludeType("Autodesk.Aec.DatabaseServices.Dictionary");
            NamespaceDescriptor geo = new NamespaceDescriptor("Geometry");
            geo.AddIncludeType("Autodesk.AutoCAD.Runtime.RXObject");
            geo.AddIncludeType("System.Enum");
            NamespaceDescriptor model = new NamespaceDescriptor("Modeler");
            model.AddIncludeType("Autodesk.Aec.Modeler.Entity");
            model.AddIncludeType("System.Enum");
            ClassValidator cv = new ClassValidator();
            cv.m_namespaces.Add(dbsvc);
            cv.m_namespaces.Add(geo);
            cv.m_namespaces.Add(model);

            // Writes to the Reverse_Properties folder, while initialize reads from Properties. The
            // sample is therefore not loaded unless it is copied across. FileMode.Create
            // overwrites any existing file.
            FileStream file = new FileStream(
                filename("Reverse_Properties"),
                FileMode.Create);
            XmlSerializer xs = new XmlSerializer(typeof(ClassValidator));
            xs.Serialize(file, cv);
            file.Close();
        }

        /// <summary>
        /// Initializes the class validator, property descriptors, inclusion/exclusion lists.
        /// </summary>
        public static void initialize(ref ClassValidator validator)
        {
            // A fresh empty validator is assigned first. On a missing file or a failed cast it is
            // set to null before rethrowing. On access denial, or any other exception, it stays as
            // the fresh empty validator.
            validator = new ClassValidator();
            try
            {
                using FileStream file = new FileStream(
                        filename("Properties"),
                        FileMode.Open);
                XmlSerializer xs = new XmlSerializer(typeof(ClassValidator));
                validator = (ClassValidator)xs.Deserialize(file);
                file.Close();
            }
            catch (FileNotFoundException)
            {
                validator = null;
                throw;
            }
            catch (InvalidCastException)
            {
                validator = null;
                throw;
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
        }

        /// <summary>
        /// Specifies the expected filename for the specified set.
        /// </summary>
        public static string filename(string directory)
        {
            // The file sits in the named subfolder beside the executing assembly: <assembly
            // folder>/Properties/AecClassValidator.xml.
            string dir = Path.Combine(
                Path.GetDirectoryName(
                System.Reflection.Assembly.GetExecutingAssembly().Location), directory);
            string file = Path.Combine(dir, "AecClassValidator.xml");
            return file;
        }
    }
}
