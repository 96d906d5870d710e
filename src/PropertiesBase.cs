/*
 * Gathers the readable properties of one target object so they can be shown or compared.
 * collectProperties first builds a list of property descriptors ordered by display name, then
 * calls the subclass's collectValues, which fills a value table keyed by descriptor. The
 * descriptor list comes from a shared cache keyed by the common type and the comparable-only flag,
 * or else is loaded from class descriptors found by walking up the base types. Every type query
 * calls the subclass's getTypes first, because m_types must be filled before the common type can
 * be read. Complex values become nested properties objects with this instance as parent, and enum
 * values are shown through enumeration descriptors loaded on demand.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace Autodesk.Aec.PropertyManagement
{
    public abstract class PropertiesBase : IObjectProperties
    {
        #region Constructor
        public PropertiesBase() 
        {
        }
        /// <summary>
        /// A child copies the null-object and comparable-only settings from its parent, so nested
        /// property sets filter the same way. With a null parent the field defaults stay: null
        /// objects are allowed and all properties are kept.
        /// </summary>
        public PropertiesBase(IObjectProperties parent)
        {
            m_parent = parent;
            if (m_parent != null)
            {
                m_allowNullObjects = m_parent.AllowNullObjects;
                m_comparablePropertiesOnly = m_parent.ComparablePropertiesOnly;
            }
        }
        #endregion
        #region IObjectProperties

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }
        public bool AllowNullObjects
        {
            get { return m_allowNullObjects; }
            set { m_allowNullObjects = value; }
        }
        public bool ComparablePropertiesOnly
        {
            get { return m_comparablePropertiesOnly; }
            set { m_comparablePropertiesOnly = value; }
        }
        public string ClassTypeName
        {
            // Reads FullName on CommonType directly. Callers must only use it when a common type
            // exists, that is, when the type list is not empty and the target is not null while
            // nulls are disallowed.
            get { return CommonType.FullName; }
        }
        public string ClassTypeDisplayName
        {
            get { return CommonClassDescriptor.LocalNameText; }
            set { }
        }
        public string ClassTypeDescription
        {
            get { return CommonClassDescriptor.LocalDescription.LocalText; }
            set { }
        }
        public Type ClassType
        {
            get { return CommonType; }
            set { }
        }
        
        public object TargetObject
        {
            get { return getTargetObject(); }
            set { setTargetObject(value); }
        }

        public IObjectProperties Parent
        {
            get { return m_parent; }
        }
        public ArrayList PropertyDescriptors
        {
            get { return m_properties; }
            set { m_properties = value; }
        }
        /// <summary>
        /// Runs only once per instance. A non-null m_properties means the list is already built or
        /// was assigned from outside, and the method returns at once.
        /// </summary>
        public virtual void collectPropertyDescriptors()
        {
            if (m_properties != null)
                return;
            m_properties = new ArrayList();
            Type type = CommonType;
            if (type != null)
            {
                // A cache entry for the same type and the same comparable-only flag supplies both
                // the descriptor list and the class hierarchy, and no descriptors are loaded.
                PropertyDescriptorCacheItem cacheItem = CacheManager.findPropertyDescriptors(type, ComparablePropertiesOnly);
                if (cacheItem != null)
                {
                    m_properties = cacheItem.PropertyDescriptors;
                    m_classDescriptors = cacheItem.ClassHierarchy;
                    return;
                }
            }
            ClassDescriptor classDesc = null;
            // Walks up from the common type to the first ancestor that has a class descriptor, and
            // type is left at that ancestor for the default-property lookup below. For example,
            // with C deriving from B and only B described, classDesc is B's and type ends at B.
            while (type != null)
            {
                classDesc = PropertyUtilities.loadClassDescriptor(type);
                if (classDesc != null)
                    break;
                type = type.BaseType;
            }
            if (classDesc != null)
            {
                m_classDescriptors.Add(classDesc);
                foreach (IPropertyDescriptor propDesc in classDesc.LocalizableProperties)
                {
                    // With ComparablePropertiesOnly off, every localizable property is kept.
                    // Contains uses PropertyProxy.Equals, so two descriptors with the same method
                    // name count as one.
                    if (!ComparablePropertiesOnly || propDesc.UsedInCompare)
                    {
                        if (!m_properties.Contains(propDesc))
                            m_properties.Add(propDesc);
                    }
                }
                // Default properties are proxies identified only by name. Each one is resolved to
                // a real descriptor in the known class descriptors or further up the base chain,
                // and it is kept only if used in compare, whatever ComparablePropertiesOnly says.
                foreach (PropertyProxy proxy in classDesc.DefaultProperties)
                {
                    IPropertyDescriptor propDesc = findPropertyDescriptor(proxy, type);
                    if (propDesc != null && propDesc.UsedInCompare)
                    {
                        if (!m_properties.Contains(propDesc))
                            m_properties.Add(propDesc);
                    }
                }
            }

            // Sorts by display name with ordinal comparison, so case matters: "Zeta" sorts before
            // "alpha".
            m_properties.Sort(new PropertyDescriptorComparer());
            // Stores the result for this type and flag, so later instances of the same type take
            // the cache path above. Nothing is stored when there is no common type.
            if (CommonType != null)
                CacheManager.insertPropertyDescriptors(CommonType, m_properties,
                    m_classDescriptors, ComparablePropertiesOnly);
        }

        /// <summary>
        /// Casts both items to the concrete PropertyDescriptor class, so every entry in a list
        /// sorted with it must be of that class or derive from it.
        /// </summary>
        internal class PropertyDescriptorComparer : IComparer
        {
            #region IComparer Members

            public int Compare(object x, object y)
            {
                return string.Compare(((PropertyDescriptor)x).DisplayName, ((PropertyDescriptor)y).DisplayName, StringComparison.Ordinal);
            }

            #endregion
        }
        /// <summary>
        /// Descriptors have to exist before values can be read against them, which fixes the order
        /// of these two steps.
        /// </summary>
        public virtual bool collectProperties()
        {
            collectPropertyDescriptors();

            return this.collectValues();
        }

        public abstract bool collectValues();
        public abstract void getTypes();
        #endregion

        #region Misc accessors/mutators/converters/etc.
        public object getValue(IPropertyDescriptor propDesc)
        {
            return getConvertedValue(getRawValue(propDesc));
        }
        /// <summary>
        /// Reads the table filled by the last collectValues. HybridDictionary returns null for a
        /// missing key, so a property that was filtered out reads as null.
        /// </summary>
        public object getRawValue(IPropertyDescriptor propDesc)
        {
            return PropertyValues[propDesc];
        }

        /// <summary>
        /// Calls ToString on the converted value, so the stored value must be non-null.
        /// </summary>
        public string getFormattedValue(IPropertyDescriptor propDesc)
        {
            return getConvertedValue(getValue(propDesc)).ToString();
        }
        public abstract bool isObjectNull();
        /// <summary>
        /// For a single object the common type is the first entry getTypes stored, which is the
        /// most derived non-system type. It is null when nulls are disallowed and the target is
        /// null, or when the type list is empty.
        /// </summary>
        public Type CommonType
        {
            get
            {
                getTypes();
                if (!AllowNullObjects && isObjectNull())
                    return null;
                if (areTypesEmpty())
                    return null;

                return m_types[0] as Type;
            }
        }
        /// <summary>
        /// Walks from the common type up the base chain to the first type already present in
        /// m_classDescriptors, and stops with null at the root. CommonType must be non-null,
        /// because BaseType is read on the first pass.
        /// </summary>
        public ClassDescriptor CommonClassDescriptor
        {
            get
            {
                ClassDescriptor classDesc = null;
                Type type = CommonType;
                while (classDesc == null)
                {
                    classDesc = findClassDescriptor(type);
                    if (type.BaseType == null)
                        break;
                    type = type.BaseType;
                }
                return classDesc;
            }
        }
        public ArrayList ClassDescriptors
        {
            get { return m_classDescriptors; }
        }
        public HybridDictionary PropertyValues
        {
            get { return m_propValues; }
        }
        #endregion
        #region Protected methods and properties
        /// <summary>
        /// Enums become their display string. Every other value, including null, passes through
        /// unchanged.
        /// </summary>
        private object getConvertedValue(object value)
        {
            if (value == null)
                return value;
            if (value.GetType().IsEnum)
                return this.convertEnumToString(value as Enum);
            return value;
        }
        protected abstract object getTargetObject();
        protected abstract void setTargetObject(object obj);

        public bool areTypesEmpty()
        {
            getTypes();

            return m_types == null || m_types.Count == 0;
        }
        public ArrayList Types
        {
            get
            {
                getTypes();
                return m_types;
            }
        }
        protected void getTypes(object obj, ref ArrayList types)
        {
            if (obj == null)
                return;
            getTypes(obj.GetType(), ref types);
        }
        /// <summary>
        /// Fills the list only once: a non-null list is left untouched, so it must be reset to null
        /// before it can be rebuilt. The walk stops at the first system type. For example, class C
        /// deriving from B, whose base is a system type, gives [C, B].
        /// </summary>
        protected void getTypes(Type type, ref ArrayList types)
        {
            if (types != null)
                return;
            types = new ArrayList();
            while (type != null && !PropertyUtilities.isSystemType(type))
            {
                types.Add(type);
                type = type.BaseType;
            }
        }
        /// <summary>
        /// First searches the descriptors already loaded. Failing that, it loads descriptors for
        /// base types of commonType that are not yet known, adding each to m_classDescriptors,
        /// until one holds a property named like the proxy's method. It returns null when the chain
        /// up to the first system type has none.
        /// </summary>
        protected IPropertyDescriptor findPropertyDescriptor(PropertyProxy proxy, Type commonType)
        {
            IPropertyDescriptor propDesc = null;
            foreach (ClassDescriptor classDesc in m_classDescriptors)
            {
                propDesc = findPropertyDescriptor(proxy, classDesc);
                if (propDesc != null)
                    return propDesc;
            }
            Type loopType = commonType.BaseType;
            ClassDescriptor classDescriptor = null;
            while (loopType != null && !PropertyUtilities.isSystemType(loopType))
            {
                // Types that already have a descriptor were searched in the first loop and are
                // skipped here.
                if (findClassDescriptor(loopType) == null)
                {
                    classDescriptor = PropertyUtilities.loadClassDescriptor(loopType);
                    if (classDescriptor != null)
                    {
                        m_classDescriptors.Add(classDescriptor);
                        propDesc = findPropertyDescriptor(proxy, classDescriptor);
                        if (propDesc != null)
                            break;
                    }
                }
                loopType = loopType.BaseType;
            }
            return propDesc;
        }
        /// <summary>
        /// Matches on full type name, so a type is found only if its descriptor was loaded or taken
        /// from the cache.
        /// </summary>
        public ClassDescriptor findClassDescriptor(Type type)
        {
            foreach (ClassDescriptor classDesc in m_classDescriptors)
            {
                if (classDesc.FullClassName == type.FullName)
                    return classDesc;
            }
            return null;
        }
        protected IPropertyDescriptor findPropertyDescriptor(PropertyProxy proxy, ClassDescriptor classDesc)
        {
            foreach (IPropertyDescriptor propDesc in classDesc.LocalizableProperties)
            {
                if (propDesc.Name == proxy.Method)
                    return propDesc;
            }
            return null;
        }
        /// <summary>
        /// Clears the previous values and refills them for obj from the current descriptor list, so
        /// collectPropertyDescriptors must have run first.
        /// </summary>
        protected bool collectValues(object obj)
        {
            bool success = true;
            m_propValues.Clear();
            // Tests this instance's own target, which can differ from the obj argument being read.
            bool nullRootObj = this.TargetObject == null;
            foreach (IPropertyDescriptor propDesc in PropertyDescriptors)
            {
                if (!ComparablePropertiesOnly || propDesc.UsedInCompare)
                {
                    object val = null;
                    // A getter that throws is absorbed here. The descriptor is still recorded,
                    // with whatever val held when the exception occurred.
                    try
                    {
                        val = propDesc.getValue(obj);
                        // For Include_NoProperties only a presence state is stored, derived from
                        // whether the target and the value are non-null, and not the value itself.
                        if (propDesc.CompareType == CompareType.Include_NoProperties)
                        {
                            val = PropertyUtilities.getCompareStateAsString(!nullRootObj, val != null);
                        }
                        else if (isValueComplex(val))
                        {
                            // A complex value is wrapped as a nested properties object named after
                            // the descriptor's display name.
                            val = getSubproperties(val, propDesc.DisplayName);
                        }
                    }
                    catch
                    {
                    }
                    // Keys compare by method name through PropertyProxy's Equals and GetHashCode.
                    // A list built by collectPropertyDescriptors is de-duplicated the same way, so
                    // Add meets no existing key.
                    this.PropertyValues.Add(propDesc, val);
                }
            }
            return success;
        }
        public static bool isValueComplex(Object value)
        {
            return PropertyUtilities.isValueComplex(value);
        }
        /// <summary>
        /// Falls back to the enum's own ToString name when no enumeration descriptor is found.
        /// </summary>
        public string convertEnumToString(object value)
        {
            string displayName = value.ToString();
            EnumerationDescriptor enumDesc = findEnumerationDescriptor(value.GetType());
            if (enumDesc != null)
                displayName = enumDesc.ToString(value);
            return displayName;
        }
        /// <summary>
        /// Looks the type up by full name in this instance's list and loads it on first use. A null
        /// load result is not stored, so the load is tried again on the next call. A non-enum type
        /// throws ArgumentException.
        /// </summary>
        protected EnumerationDescriptor findEnumerationDescriptor(Type type)
        {
            if (!type.IsEnum)
                throw new ArgumentException();
            foreach (EnumerationDescriptor enumDesc in m_enumDescriptors)
            {
                if (enumDesc.FullName == type.FullName)
                    return enumDesc;
            }
            EnumerationDescriptor enumDescRetVal = PropertyUtilities.loadEnumerationDescriptor(type);
            if (enumDescRetVal != null)
                m_enumDescriptors.Add(enumDescRetVal);
            return enumDescRetVal;
        }
        /// <summary>
        /// Tries the factories in a fixed order and returns the first non-null result. The generic
        /// factory comes last, and its result is returned even when it is null.
        /// </summary>
        protected virtual object getSubproperties(object subObject, string strName)
        {
            PropertiesBase props = AutocadObjectProperties.createProperties(subObject, strName, this);
            if (props != null)
                return props;

            props = ClassificationCollectionObjectProperties.createProperties(subObject, strName, this);
            if (props != null)
                return props;

            props = CollectionObjectProperties.createProperties(subObject, strName, this);
            if (props != null)
                return props;

            return GenericObjectProperties.createProperties(subObject, strName, this);
        }
        #endregion

        #region Member variables
        /// <summary>
        /// Defaults to true, so null targets are tolerated unless a parent or caller turns this
        /// off.
        /// </summary>
        bool m_allowNullObjects = true;
        bool m_comparablePropertiesOnly;
        IObjectProperties m_parent;
        string m_name = string.Empty;
        string m_displayName = string.Empty;
        /// <summary>
        /// Null means the descriptors have not been collected yet.
        /// </summary>
        protected ArrayList m_properties;
        protected HybridDictionary m_propValues = new HybridDictionary();
        /// <summary>
        /// Stays null until getTypes fills it, and is filled only once.
        /// </summary>
        protected ArrayList m_types;
        /// <summary>
        /// Holds the class descriptors loaded so far, searched by full class name. It is replaced
        /// by the cached hierarchy when the cache supplies the descriptors.
        /// </summary>
        ArrayList m_classDescriptors = new ArrayList();
        ArrayList m_enumDescriptors = new ArrayList();
        #endregion
    }
}
