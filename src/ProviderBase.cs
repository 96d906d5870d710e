/*
 * Compares two objects property by property through a pair of PropertiesBase sets, m_objProps1 and
 * m_objProps2, which this class reads but does not assign. Descriptors are collected once on
 * whichever side is usable and handed to the other, so both sides index values by the same list.
 * Values are then read from both objects: simple values are compared directly, and complex ones go
 * to child providers from PropertyProviderManager with this provider as parent. Null handling,
 * comparable-only and differences-only settings flow down from a parent provider and are pushed
 * into both sets when changed. Additional providers for the pair are created once and appended as
 * extra descriptors.
 */
using System;
using System.Collections;
using System.IO;

namespace Autodesk.Aec.PropertyManagement
{
    public abstract class ProviderBase : IPropertyProvider
    {
        #region Constructor
        public ProviderBase()
        {
        }
        public ProviderBase(bool exactEquivalence)
        {
            ExactClassTypeEquivalence = exactEquivalence;
        }
        /// <summary>
        /// The setters forward values to the property sets only when these are non-null.
        /// transferCommonProperties copies the settings across again for sets that exist.
        /// </summary>
        protected ProviderBase(IPropertyProvider parentProvider)
        {
            m_parentProvider = parentProvider;
            if (m_parentProvider != null)
            {
                DifferencesOnly = this.m_parentProvider.DifferencesOnly;
                AllowNullObjects = this.m_parentProvider.AllowNullObjects;
                ComparablePropertiesOnly = m_parentProvider.ComparablePropertiesOnly;
            }
        }
        #endregion
        #region IPropertyProvider
        /// <summary>
        /// Only a set whose name is still empty takes the provider's name, so a name given to a set
        /// directly is kept.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
                if (m_objProps1 != null && m_objProps1.Name == string.Empty)
                    m_objProps1.Name = value;
                if (m_objProps2 != null && m_objProps2.Name == string.Empty)
                    m_objProps2.Name = value;
            }
        }
        public string DisplayName
        {
            get { return m_displayName; }
            set
            {
                m_displayName = value;
                if (m_objProps1 != null && m_objProps1.DisplayName == string.Empty)
                    m_objProps1.DisplayName = value;
                if (m_objProps2 != null && m_objProps2.DisplayName == string.Empty)
                    m_objProps2.DisplayName = value;
            }
        }
        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }
        public string ClassTypeName
        {
            get { return CommonType.FullName; }
        }
        public string ClassTypeDisplayName
        {
            get { return CommonClassDescriptor.LocalNameText; }
        }
        public Type ClassType
        {
            get { return CommonType; }
            set { }
        }

        public PropertyCollectionBehaviorType Behavior
        {
            get { return m_behavior; }
            set { m_behavior = value; }
        }
        public bool AllowNullObjects
        {
            get { return m_allowNullObjects; }
            set
            {
                m_allowNullObjects = value;
                if (m_objProps1 != null)
                    m_objProps1.AllowNullObjects = m_allowNullObjects;
                if (m_objProps2 != null)
                    m_objProps2.AllowNullObjects = m_allowNullObjects;
            }
        }
        public bool ComparablePropertiesOnly
        {
            get { return m_comparablePropertiesOnly; }
            set
            {
                m_comparablePropertiesOnly = value;
                if (m_objProps1 != null)
                    m_objProps1.ComparablePropertiesOnly = m_comparablePropertiesOnly;
                if (m_objProps2 != null)
                    m_objProps2.ComparablePropertiesOnly = m_comparablePropertiesOnly;
            }
        }
        public bool DifferencesOnly
        {
            get { return m_differencesOnly; }
            set { m_differencesOnly = value; }
        }
        /// <summary>
        /// A provider always compares exactly two objects, matching the two ObjectIndex values.
        /// </summary>
        public int ObjectCount
        {
            get { return 2; }
        }
        public ArrayList PropertyDescriptors
        {
            get { return objectProperties().PropertyDescriptors; }
        }
        public IPropertyProvider ParentProvider
        {
            get { return m_parentProvider; }
        }

        /// <summary>
        /// Values are collected only when descriptors could be collected, that is, when the types
        /// were compatible.
        /// </summary>
        public bool collectProperties()
        {
            bool success = this.collectPropertyDescriptors();
            return success && this.collectValues();
        }
        public abstract bool collectValues();
        /// <summary>
        /// Index 0 maps to the first set's target and index 1 to the second's. Any other index
        /// throws ArgumentException.
        /// </summary>
        public object objectAt(int index)
        {
            switch ((ObjectIndex)index)
            {
                case ObjectIndex.TargetObjectIndex1:
                    return m_objProps1.TargetObject;
                case ObjectIndex.TargetObjectIndex2:
                    return m_objProps2.TargetObject;
                default:
                    throw new ArgumentException();
            }
        }
        /// <summary>
        /// With DifferencesOnly, collectValues stores only differing properties, so a property
        /// qualifies only when both sides hold a value for it. Otherwise every descriptor
        /// qualifies.
        /// </summary>
        public bool isValidForCompare(IPropertyDescriptor propDesc)
        {
            if (DifferencesOnly)
                return (m_objProps1.PropertyValues.Contains(propDesc)
                    && m_objProps2.PropertyValues.Contains(propDesc));
            else
                return true;
        }
        /// <summary>
        /// Compares references, and returns -1 when obj is neither target.
        /// objectPropertiesAsInstance uses that -1 to keep searching in parent providers.
        /// </summary>
        public virtual int indexOf(Object obj)
        {
            if (obj == m_objProps1.TargetObject)
                return (int)ObjectIndex.TargetObjectIndex1;
            if (obj == m_objProps2.TargetObject)
                return (int)ObjectIndex.TargetObjectIndex2;
            return -1;
        }
        #endregion
        #region Accessors/Mutators/Converters
        public bool ExactClassTypeEquivalence
        {
            get { return m_exactEquivalence; }
            set { m_exactEquivalence = value; }
        }
        /// <summary>
        /// When one side has no types, the other side's common type is used. When both have types,
        /// the first type in list 1 (most derived first) that also appears in list 2 wins. For
        /// example, [Door, Opening] and [Window, Opening] give Opening, while [Door] and [Window]
        /// give null.
        /// </summary>
        public Type CommonType
        {
            get
            {
                getTypes();
                bool emptyTypes1 = m_objProps1.areTypesEmpty();
                bool emptyTypes2 = m_objProps2.areTypesEmpty();

                if (!AllowNullObjects && areObjectsNull())
                    return null;
                if (emptyTypes1)
                {
                    if (!emptyTypes2)
                        return m_objProps2.CommonType;
                    else
                        return null;
                }
                else if (emptyTypes2)
                    return m_objProps1.CommonType;

                foreach (Type type1 in m_objProps1.Types)
                {
                    foreach (Type type2 in m_objProps2.Types)
                    {
                        if (type1 == type2)
                            return type1;
                    }
                }

                return null;
            }
        }
        /// <summary>
        /// Walks from the common type up the base chain to the first type the chosen property set
        /// already describes. A null common type ends the loop after one lookup.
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
                    if (type == null || type.BaseType == null)
                        break;
                    type = type.BaseType;
                }
                return classDesc;
            }
        }
        protected ArrayList AdditionalProviders
        {
            get { return m_additionalProviders; }
        }
        #endregion
        #region Equivalency-related
        /// <summary>
        /// True when either side is null.
        /// </summary>
        public virtual bool areObjectsNull()
        {
            return m_objProps1.isObjectNull()
                || m_objProps2.isObjectNull();
        }
        /// <summary>
        /// An empty descriptor list leaves nothing to compare, so the objects count as equivalent.
        /// Incompatible types throw instead of returning false.
        /// </summary>
        public virtual bool areEquivalent()
        {
            if (!this.collectPropertyDescriptors())
                throw new InvalidOperationException("Failed to collect property descriptors!");

            if (this.objectProperties().PropertyDescriptors.Count == 0)
                return true;
            else
                return this.arePropertiesEquivalent();
        }

        /// <summary>
        /// Collect the property descriptors shared by the two objects.
        /// </summary>
        public virtual bool collectPropertyDescriptors()
        {
            // Incompatible types stop here, before any descriptor is built.
            if (!typesAreEqual())
                return false;
            getPropertyDescriptors();
            return true;
        }
        /// <summary>
        /// Two null lists count as equal, and a single null list passes only when null objects are
        /// allowed. In exact mode, the list lengths and the first (most derived) types must match,
        /// and two empty lists throw InvalidDataException. Otherwise any shared type is enough.
        /// </summary>
        protected bool typesAreEqual()
        {
            getTypes();
            ArrayList typeList1 = m_objProps1.Types;
            ArrayList typeList2 = m_objProps2.Types;

            if (typeList1 == null && typeList2 == null)
                return true;
            if (typeList1 == null || typeList2 == null)
                return m_allowNullObjects;

            if (this.ExactClassTypeEquivalence)
            {
                if (typeList1.Count != typeList2.Count)
                    return false;

                if (typeList1.Count > 0)
                {
                    // we'll only have one type per list, so...
                    return typeList1[0] == typeList2[0];
                }
                else
                    throw new InvalidDataException();
            }
            else
            {
                return (CommonType != null);
            }
        }
        protected void getTypes()
        {
            m_objProps1.getTypes();
            m_objProps2.getTypes();
        }
        /// <summary>
        /// Collects descriptors once on the chosen set and gives the same list to the other side.
        /// If the chosen set's target differs from side 1's, side 1 receives the list; otherwise
        /// side 2 does. An existing list on the chosen set skips the whole step.
        /// </summary>
        protected void getPropertyDescriptors()
        {
            IObjectProperties commonProps = this.objectProperties();
            if (commonProps.PropertyDescriptors != null)
                return;
            commonProps.collectPropertyDescriptors();
            if (commonProps.TargetObject != m_objProps1.TargetObject)
            {
                m_objProps1.PropertyDescriptors = commonProps.PropertyDescriptors;
            }
            else
            {
                m_objProps2.PropertyDescriptors = commonProps.PropertyDescriptors;
            }
        }
        public ClassDescriptor findClassDescriptor(Type type)
        {
            return objectPropertiesAsInstance().findClassDescriptor(type);
        }

        /// <summary>
        /// Returns false at the first differing property, so later properties and additional
        /// providers are not examined. Only properties used in compare are checked, whatever
        /// ComparablePropertiesOnly says.
        /// </summary>
        protected bool impArePropertiesEquivalent(Object obj1, Object obj2)
        {
            if (!this.collectPropertyDescriptors())
                return false;
            ArrayList subProviders = new ArrayList();
            IObjectProperties props = objectProperties();
            if (props.PropertyDescriptors != null && props.PropertyDescriptors.Count > 0)
            {
                foreach (IPropertyDescriptor propDesc in props.PropertyDescriptors)
                {
                    if (propDesc.UsedInCompare)
                    {
                        object val1 = null, val2 = null;
                        PropertyUtilities.getValue(obj1, propDesc, out val1);
                        PropertyUtilities.getValue(obj2, propDesc, out val2);

                        // A value that is already a provider, with nothing on the other side, is
                        // checked on its own and recorded, so the additional-provider loop below
                        // does not check it again.
                        if (val1 is IPropertyProvider && val2 == null)
                        {
                            IPropertyProvider prov = val1 as IPropertyProvider;
                            if (!PropertyUtilities.exceptionlessArePropertiesEquivalent(prov))
                                return false;
                            subProviders.Add(val1);
                        }
                        else
                        {
                            // Complex values go to a child provider that is disposed after use.
                            // With no provider the property is skipped. When the child reports
                            // equivalence, both values are cleared so the null checks below pass.
                            if (isValueComplex(val1) || isValueComplex(val2))
                            {
                                IPropertyProvider prov = getProvider(val1, val2, propDesc);
                                if (prov == null)
                                    continue;
                                try
                                {
                                    if (!PropertyUtilities.exceptionlessArePropertiesEquivalent(prov))
                                        return false;
                                    val1 = val2 = null;
                                }
                                finally
                                {
                                    PropertyUtilities.disposeOfObject(prov);
                                }
                            }
                            // For simple values, both null counts as equal and exactly one null
                            // differs. Otherwise valuesAreEqual decides using the descriptor.
                            if (val1 == null)
                            {
                                if (val2 != null)
                                    return false;
                            }
                            else
                            {
                                if (val2 == null)
                                    return false;
                                else if (!PropertyUtilities.valuesAreEqual(val1, val2, propDesc))
                                    return false;
                            }
                        }
                    }
                }
            }
            // Additional providers are created on the first call only and then reused.
            this.collectAdditionalProviders(obj1, obj2);

            foreach (IPropertyProvider additionalProvider in m_additionalProviders)
            {
                if (!subProviders.Contains(additionalProvider)
                    && !PropertyUtilities.exceptionlessArePropertiesEquivalent(additionalProvider))
                    return false;
                // Stick this provider in the list of subproviders
                // so that we don't end up comparing this provider
                // with itself.  The first provider in the list
                // has its own comparison logic.
                subProviders.Add(additionalProvider);
            }
            return true;
        }
        public abstract bool arePropertiesEquivalent();
        #endregion

        #region Property collection
        /// <summary>
        /// Clears both value tables and refills them side by side, so every stored property has an
        /// entry on both sides. A complex pair is stored as its provider on side 1 and null on side
        /// 2.
        /// </summary>
        protected bool collectValues(Object obj1, Object obj2)
        {
            bool success = true;
            m_objProps1.PropertyValues.Clear();
            m_objProps2.PropertyValues.Clear();
            bool nullObject1 = m_objProps1.isObjectNull();
            bool nullObject2 = m_objProps2.isObjectNull();
            // The root is the object of the top provider, found through the parent chain, so
            // nested providers know whether the whole object exists on each side.
            bool nullRootObj1 = isRootObjectNull(ObjectIndex.TargetObjectIndex1);
            bool nullRootObj2 = isRootObjectNull(ObjectIndex.TargetObjectIndex2);

            bool equiv = true;
            IObjectProperties commonProps = objectProperties();

            foreach (IPropertyDescriptor propDesc in commonProps.PropertyDescriptors)
            {
                equiv = true;
                if (!ComparablePropertiesOnly || propDesc.UsedInCompare)
                {
                    object val1 = null, val2 = null;
                    success &= PropertyUtilities.getValue(obj1, propDesc, out val1);
                    success &= PropertyUtilities.getValue(obj2, propDesc, out val2);

                    // A property that is null on both sides is never stored.
                    if (val1 != null || val2 != null)
                    {
                        if (isValueComplex(val1) || isValueComplex(val2))
                        {
                            IPropertyProvider prov = getProvider(val1, val2, propDesc);
                            // With no provider for a complex pair, the property is left out of
                            // both tables.
                            if (prov == null)
                                continue;
                            // Equivalence is judged before the child collects its own values. The
                            // child then stands as the stored value, so its nested properties can
                            // be read from side 1.
                            equiv = PropertyUtilities.exceptionlessArePropertiesEquivalent(prov);
                            prov.collectProperties();
                            val1 = prov; val2 = null;
                        }
                        else
                            equiv = PropertyUtilities.valuesAreEqual(val1, val2, propDesc);

                        // If you only want to see the differences, don't insert equivalent properties.
                        if (!m_differencesOnly || !equiv || nullRootObj1 ^ nullRootObj2)
                        {
                            // Values are stored when all values are wanted, when they differ, or
                            // when exactly one root is null. For example, with DifferencesOnly on,
                            // equal values 5 and 5 under two existing roots are dropped. If root 2
                            // is null they are kept, so the missing object shows every property.
                            if (propDesc.CompareType == CompareType.Include_NoProperties)
                            {
                                PropertyUtilities.handleCompareState(!nullRootObj1, !nullRootObj2, equiv, ref val1, ref val2);
                            }
                            this.m_objProps1.PropertyValues.Add(propDesc, val1);
                            this.m_objProps2.PropertyValues.Add(propDesc, val2);
                        }
                    }
                }
            }
            collectAdditionalValues(obj1, obj2, nullRootObj1, nullRootObj2);

            // Each failed read clears success, but collection carries on through the remaining
            // properties.
            return success;
        }
        #endregion

        #region Misc methods
        protected bool areTypesEmpty(ArrayList typeList)
        {
            return typeList == null || typeList.Count == 0;
        }
        protected bool isValueComplex(object value)
        {
            return PropertiesBase.isValueComplex(value);
        }
        #endregion

        #region Polymorphic access
        public IObjectProperties objectProperties()
        {
            return objectPropertiesAsInstance();
        }
        public IObjectProperties objectPropertiesAt(int index)
        {
            return objectPropertiesAt((ObjectIndex)index);
        }
        public enum ObjectIndex
        {
            TargetObjectIndex1 = 0,
            TargetObjectIndex2 = 1
        }
        public IObjectProperties objectPropertiesAt(ObjectIndex objIndex)
        {
            switch (objIndex)
            {
                case ObjectIndex.TargetObjectIndex1:
                    return m_objProps1;
                case ObjectIndex.TargetObjectIndex2:
                    return m_objProps2;
                default:
                    throw new ArgumentException();
            }
        }
        protected virtual IPropertyProvider getProvider(object subObject1, object subObject2, IPropertyDescriptor propDesc)
        {
            PropertyProviderManager pmanager = PropertyProviderManager.getInstance();
            if (pmanager != null)
                return pmanager.createProvider(subObject1, subObject2,
                   propDesc.Name, propDesc.DisplayName, this);
            else
                return null;
        }
        /// <summary>
        /// Besides a plain null reference, either of two database ObjectId types counts as null
        /// when it holds the null id. The class form exposes the inner id through Id, while the
        /// struct form is unboxed by the cast.
        /// </summary>
        protected bool isRootObjectNull(ObjectIndex index)
        {
            object rootVal = getRootObject(index);
            if (rootVal is Autodesk.Aec.DatabaseServices.ObjectId)
            {
                Autodesk.Aec.DatabaseServices.ObjectId rootId = rootVal as Autodesk.Aec.DatabaseServices.ObjectId;
                return rootId.Id.IsNull;
            }
            if (rootVal is Autodesk.AutoCAD.DatabaseServices.ObjectId)
            {
                Autodesk.AutoCAD.DatabaseServices.ObjectId rootId = (Autodesk.AutoCAD.DatabaseServices.ObjectId)rootVal;
                return rootId.IsNull;
            }
            return rootVal == null;
        }
        /// <summary>
        /// Climbs ParentProvider links to the top provider and asks it for the object at this
        /// index.
        /// </summary>
        protected object getRootObject(ObjectIndex index)
        {
            IPropertyProvider root = this;
            while (root != null)
            {
                if (root.ParentProvider == null)
                    break;
                root = root.ParentProvider;
            }
            return root.objectAt((int)index);
        }
        /// <summary>
        /// Searches this provider and then its ancestors for the object's index, stopping at the
        /// first that knows it. That index is mapped to this provider's own sets, so an object
        /// found at index 1 in the parent returns m_objProps2 here. An object found nowhere throws
        /// ArgumentException.
        /// </summary>
        protected virtual PropertiesBase objectPropertiesAsInstance(object targetObject)
        {
            int index = -1;
            for (IPropertyProvider tmp = this; tmp != null && index == -1; tmp = tmp.ParentProvider)
                index = tmp.indexOf(targetObject);
            if (index >= 0 && index < this.ObjectCount)
            {
                if (index == 0)
                    return m_objProps1;
                if (index == 1)
                    return m_objProps2;
            }
            throw new ArgumentException();
        }
        /// <summary>
        /// Picks side 1 unless its object is null, and otherwise side 2, which may itself be null
        /// when nulls are allowed. It returns null when nulls are disallowed and either side is
        /// null.
        /// </summary>
        protected virtual PropertiesBase objectPropertiesAsInstance()
        {
            if (!m_allowNullObjects && areObjectsNull())
            {
                return null;
            }
            else if (!m_objProps1.isObjectNull())
                return m_objProps1;
            return m_objProps2;
        }
        /// <summary>
        /// Pushes the provider's current settings into whichever property sets exist.
        /// </summary>
        protected virtual void transferCommonProperties()
        {
            if (m_objProps1 != null)
            {
                m_objProps1.AllowNullObjects = AllowNullObjects;
                m_objProps1.ComparablePropertiesOnly = ComparablePropertiesOnly;
            }
            if (m_objProps2 != null)
            {
                m_objProps2.AllowNullObjects = AllowNullObjects;
                m_objProps2.ComparablePropertiesOnly = ComparablePropertiesOnly;
            }
        }
        /// <summary>
        /// Each additional provider becomes a pseudo-property. A descriptor wrapping it is added to
        /// both lists if absent, and the provider is stored on side 1 with null on side 2, the same
        /// layout as complex values. The indexer replaces existing entries rather than throwing on
        /// a duplicate key.
        /// </summary>
        private void collectAdditionalValues(Object obj1, Object obj2, bool nullRootObj1, bool nullRootObj2)
        {
            collectAdditionalProviders(obj1, obj2);
            bool equiv = true;
            foreach (IPropertyProvider additionalProvider in m_additionalProviders)
            {
                equiv = PropertyUtilities.exceptionlessArePropertiesEquivalent(additionalProvider);
                additionalProvider.collectProperties();

                if (!m_differencesOnly || !equiv || nullRootObj1 ^ nullRootObj2)
                {
                    AdditionalProviderPropertyDescriptor propDesc = new AdditionalProviderPropertyDescriptor(additionalProvider);
                    // A descriptor of that name may stand in the list from an earlier collection;
                    // its values are replaced.
                    if (!m_objProps1.PropertyDescriptors.Contains(propDesc))
                        m_objProps1.PropertyDescriptors.Add(propDesc);
                    if (!m_objProps2.PropertyDescriptors.Contains(propDesc))
                        m_objProps2.PropertyDescriptors.Add(propDesc);
                    m_objProps1.PropertyValues[propDesc] = additionalProvider;
                    m_objProps2.PropertyValues[propDesc] = null;
                }
            }
        }
        /// <summary>
        /// The list is built only once and reused on later calls, even for other objects. Each new
        /// provider takes this provider's settings. Without a manager an empty list is used, so the
        /// loops that follow still run.
        /// </summary>
        protected virtual void collectAdditionalProviders(object obj1, object obj2)
        {
            if (this.m_additionalProviders == null)
            {
                PropertyProviderManager pmanager = PropertyProviderManager.getInstance();
                if (pmanager != null)
                {
                    m_additionalProviders = pmanager.createAdditionalProviders(obj1, obj2, this);
                    foreach (IPropertyProvider provider in m_additionalProviders)
                    {
                        provider.DifferencesOnly = this.DifferencesOnly;
                        provider.AllowNullObjects = this.AllowNullObjects;
                        provider.ComparablePropertiesOnly = this.ComparablePropertiesOnly;
                    }
                }
                else
                    m_additionalProviders = new ArrayList();
            }
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Disposes the additional providers this provider created, if it created any.
        /// </summary>
        ~ProviderBase()
        {
            if (m_additionalProviders != null)
            {
                foreach (Object owedDispose in m_additionalProviders)
                    PropertyUtilities.disposeOfObject(owedDispose);
            }
        }
        #endregion

        #region Member variables
        bool m_allowNullObjects = true;
        string m_name = string.Empty;
        string m_displayName = string.Empty;
        string m_description = string.Empty;
        bool m_exactEquivalence;
        bool m_comparablePropertiesOnly;
        bool m_differencesOnly;
        IPropertyProvider m_parentProvider;
        PropertyCollectionBehaviorType m_behavior;
        #endregion
        #region Protected Member variables
        /// <summary>
        /// Property sets for the two compared objects, at index 0 and index 1.
        /// </summary>
        protected PropertiesBase m_objProps1;
        protected PropertiesBase m_objProps2;
        protected ArrayList m_additionalProviders;
        #endregion
    }
}
