/*
 * Holds one target object, the property descriptors that describe it and the values read from it,
 * keyed by descriptor. A derived class fills PropertyDescriptors in collectPropertyDescriptors.
 * collectProperties runs that step and then collectValues, which reads each descriptor's value
 * from the target into m_propValues, and getValue and getFormattedValue read those stored values
 * back. A parent given at initialization supplies the null-object and comparable-only flags, and
 * display texts that were never set fall back to starred forms of the name.
 */
namespace Autodesk.Aec.PropertyManagement
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;

    public  abstract class SimpleObjectProperties : IObjectProperties
    {
        /////////////////////////////////////////////////////
        //
        // Constructors and Initializers
        //

        #region ------------ Constructors and Initializers ------------

        protected SimpleObjectProperties()
        {
        }

        public SimpleObjectProperties(IObjectProperties parent)
        {
            this.initialize(parent);
        }

        public SimpleObjectProperties(object obj)
        {
            this.initialize(obj);
        }

        public SimpleObjectProperties(object obj, IObjectProperties parent)
        {
            this.initialize(obj, parent);
        }

        public void initialize(object obj)
        {
            this.TargetObject = obj;
        }

        public void initialize(IObjectProperties parent)
        {
            // The parent's AllowNullObjects and ComparablePropertiesOnly are copied once here, so
            // later changes on the parent do not reach this object; a null parent leaves the
            // current flags unchanged.
            this.m_parent = parent;

            if(this.m_parent != null)
            {
                this.m_allowNullObjects = this.m_parent.AllowNullObjects;
                this.m_comparablePropertiesOnly = this.m_parent.ComparablePropertiesOnly;
            }
        }

        public void initialize(object obj, IObjectProperties parent)
        {
            this.initialize(obj);
            this.initialize(parent);
        }

        #endregion

        ////////////////////////////////////////////////////////////////////
        //
        // Properties and Methods derived from IObjectProperties
        //

        #region ------------ Properties and Methods derived from IObjectProperties ------------

        private bool m_allowNullObjects = true;
        private bool m_comparablePropertiesOnly = false;
        private IObjectProperties m_parent = null;
        private System.Type m_classType = null;
        private object m_obj = null;

        private string m_name = string.Empty;
        /// <summary>
        /// Created with no resource link, so each text is whatever its setter stores and stays
        /// empty until then.
        /// </summary>
        private LocalizableString m_localName = new LocalizableString();
        private LocalizableString m_localDescription = new LocalizableString();
        private LocalizableString m_localClassTypeName = new LocalizableString();

        /// <summary>
        /// Null until a derived class's collectPropertyDescriptors fills it; collectValues needs it
        /// to be set.
        /// </summary>
        protected ArrayList m_properties = null;

        /// <summary>
        /// Lookups use the descriptors' Equals and GetHashCode, which for SimplePropertyDescriptor
        /// compare by Name only.
        /// </summary>
        protected  HybridDictionary m_propValues = new HybridDictionary();

        public  virtual bool AllowNullObjects
        {
            get { return m_allowNullObjects; }
            set { m_allowNullObjects = value; }
        }

        public virtual string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string ClassTypeName
        {
            // ClassType must be set before this is read.
            get { return this.ClassType.FullName; }
        }

        public virtual string DisplayName
        {
            get
            {
                // An empty text is replaced by "*" plus Name and stored, so later Name changes do
                // not update it; for example, Name "Door" gives "*Door".
                if (m_localName.LocalText.Length == 0)
				    m_localName.LocalText = "*" + this.Name;

                return m_localName.LocalText;
            }
            set { m_localName.LocalText = value; }
        }

        public virtual bool ComparablePropertiesOnly
        {
            get { return m_comparablePropertiesOnly; }
            set { m_comparablePropertiesOnly = value; }
        }

        public virtual string ClassTypeDisplayName
        {
            get
            {
                // Same stored fallback, also built from Name rather than from ClassType.
                if (m_localClassTypeName.LocalText.Length == 0)
				    m_localClassTypeName.LocalText = "*" + this.Name;

                return m_localClassTypeName.LocalText;
            }
            set { m_localClassTypeName.LocalText = value; }
        }

        public virtual  string ClassTypeDescription
        {
            get
            {
                // Falls back to ClassTypeDisplayName, which may itself be a fallback: with Name
                // "Door" and no texts set, the description becomes "**Door".
                if (m_localDescription.LocalText.Length == 0)
					m_localDescription.LocalText = "*" + this.ClassTypeDisplayName;

                return m_localDescription.LocalText;
            }
            set { m_localDescription.LocalText = value; }
        }

        public virtual System.Type ClassType
        {
            get { return m_classType; }
            set { m_classType = value; }
        }

        public virtual object TargetObject
        {
            get { return m_obj; }
            set { m_obj = value; }
        }

        public abstract  void collectPropertyDescriptors();

        public IObjectProperties Parent
        {
            get { return this.m_parent; }
        }

        public ArrayList PropertyDescriptors
        {
            get { return m_properties; }
            set { m_properties = value; }
        }

        public virtual bool collectProperties()
        {
            // Descriptors are rebuilt on every call before the values are read.
            this.collectPropertyDescriptors();
            return this.collectValues();
        }

        public virtual bool collectValues()
        {
            bool val = true;
            // Clearing first keeps values from an earlier run out of the new set.
            this.m_propValues.Clear();

            for(IEnumerator i = this.PropertyDescriptors.GetEnumerator(); i.MoveNext(); )
            {
                IPropertyDescriptor pd = (IPropertyDescriptor)i.Current;
                try
                {
                    // A descriptor whose read throws, or one equal to a descriptor already added
                    // (Add rejects duplicate keys), is left out and makes the result false, while
                    // the remaining descriptors are still read.
                    object rawValue = pd.getValue(this.TargetObject);
                    this.m_propValues.Add(pd, rawValue);
                }
                catch(System.Exception)
                {
                    val = false;
                }
            }

            return val;
        }

        public virtual object getValue(IPropertyDescriptor propDesc)
        {
            object val;

            // Gets the stored value first, then passes it through
            // PropertyUtilities.getConvertedValue.
            val = this.getRawValue(propDesc);
            val = PropertyUtilities.getConvertedValue(val);

            return val;
        }

        public virtual object getRawValue(IPropertyDescriptor propDesc)
        {
            // The HybridDictionary indexer returns null for a missing key, so a descriptor with no
            // stored value reads the same as a stored null.
            return this.m_propValues[propDesc];
        }

        public virtual string getFormattedValue(IPropertyDescriptor propDesc)
        {
            object val;

            val = this.getValue(propDesc);

            return val.ToString();
        }

        public virtual bool isObjectNull()
        {
            return (this.m_obj == null);
        }

        public virtual HybridDictionary PropertyValues
        {
            get { return this.m_propValues; }
        }

        /// <summary>
        /// Null, any enum and the types that PropertyUtilities.isSystemType accepts count as
        /// simple; any other value counts as complex.
        /// </summary>
        public static bool isValueComplex(object value)
        {
            if(value != null)
            {
                System.Type t = value.GetType();
                if(!t.IsEnum && !PropertyUtilities.isSystemType(t))
                    return true;
            }

            return false;
        }
        #endregion

    }
}
