namespace Autodesk.Aec.PropertyManagement
{
    using System;
    using System.Collections;
    using System.Xml.Serialization;

    /// <summary>
    /// Base implementation for all IPropertyDescriptor objects.
    /// </summary>
    public  class SimplePropertyDescriptor : IPropertyDescriptor
    {
        ///////////////////////////////////////////////////////////////
        //
        // Constructors and finalizer
        //
        #region ---------- Constructors and finalizer ----------

        /// <summary>
        /// Constructs a SimplePropertyDescriptor using the specified object name.
        /// </summary>
        /// <param name="interalName">internal name used to identify the object</param>
        public SimplePropertyDescriptor(string interalName)
        {
            this.Name = interalName;
        }

        /// <summary>
        /// Constructs a SimplePropertyDescriptor using the specified internal name and local display name strings.
        /// </summary>
        /// <param name="internalName">internal name used to identify the object</param>
        /// <param name="displayName">name used for UI presentation</param>
        public SimplePropertyDescriptor(string internalName, string displayName)
        {
            this.Name = internalName;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Constructs a SimplePropertyDescriptor using the specified internal name, local display name, and local description strings.
        /// </summary>
        /// <param name="interalName">internal name used to identify the object</param>
        /// <param name="displayName">name used for UI presentation</param>
        /// <param name="description">description used for UI presentation</param>
        public SimplePropertyDescriptor(string interalName, string displayName, string description)
        {
            this.Name = interalName;
            this.DisplayName = displayName;
            this.Description = description;
        }

        /// <summary>
        /// Default constructor which defaults this descriptor.
        /// </summary>
        protected SimplePropertyDescriptor()
        {
        }

        #endregion

        ///////////////////////////////////////////////////////////////
        //
        // Properties
        //
        #region ---------- Properties  ----------

        /// <summary>
        /// Returns the internal name of the property.
        /// </summary>
        public virtual string Name
        {
            get {return this.m_name;}
            set {this.m_name = value;}
        }

        /// <summary>
        /// Returns the local name of the property.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                if(this.m_localName.Length > 0)
					return this.m_localName;
				else
					return this.Name;
            }
            set { this.m_localName = value; }
        }

        /// <summary>
        /// Returns the local description of the property.
        /// </summary>
        public  virtual string Description
        {
            get
            {
                if(this.m_localDescription.Length > 0)
					return this.m_localDescription;
				else
					return this.DisplayName;
            }
            set { this.m_localDescription = value; }
        }

        public virtual BuiltinType UnitType
        {
            get { return this.m_unitType; }
            set { this.m_unitType = value; }
        }

        /// <summary>
        /// Returns the unit type name of the property.
        /// </summary>
        public  virtual string ReturnType
        {
            get {return m_returnType;}
            set {m_returnType = value;}
        }

        /// <summary>
        /// Returns the list of explicit return type names for the property.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem(typeof(string))]
        public  virtual ArrayList ExplicitReturnTypes
        {
            get {return m_explicitReturnTypes;}
            set {m_explicitReturnTypes = value;}
        }

        /// <summary>
        /// Returns or sets the editor type name used for value editing.  See UserInterfaceEditorType enumeration for options.
        /// </summary>
        public virtual string EditorType
        {
            get { return this.m_editorType; }
            set { this.m_editorType = value; }
        }

        /// <summary>
        /// Returns or sets the CompareType used for property deltas.
        /// </summary>
        public  virtual CompareType CompareType
        {
            get { return this.m_compareType; }
            set { this.m_compareType = value; }
        }

        /// <summary>
        /// Returns true if this property is used in comparisons.
        /// </summary>
        [XmlIgnore]
        public virtual bool UsedInCompare
        {
            get
            {
                return PropertyUtilities.usedInCompare(this.CompareType);
            }
        }

        /// <summary>
        /// Returns the value provider used to resolve a value.
        /// </summary>
        public virtual IPropertyValueProvider ValueProvider
        {
            get { return this.m_valueProvider; }
            set { this.m_valueProvider = value; }
        }

        #endregion

        ///////////////////////////////////////////////////////////////
        //
        // Methods
        //
        #region ---------- Methods derived from IPropertyDescriptor ----------

        ///<summary>
        /// Returns the value of the specified object.
        ///</summary>
        ///<param name="obj">
        /// The object to obtain the value for.
        ///</param>
        public object getValue(object obj)
        {
            if( this.ValueProvider != null)
                   return this.ValueProvider.getPropertyValue(obj);

            return null;
        }

        #endregion

        #region ---------- Methods derived from Object ----------

        /// <summary>
        /// Matches any IPropertyDescriptor by Name alone, whatever its concrete type. Keep this
        /// consistent with GetHashCode.
        /// </summary>
        public override bool Equals(object other)
        {
            if(other is IPropertyDescriptor)
            {
                IPropertyDescriptor pd = other as IPropertyDescriptor;
                return (pd.Name == this.Name);
            }

            return false;
        }

        /// <summary>
        /// Throws if Name has been set to null.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        #endregion

        ///////////////////////////////////////////////////////////////
        //
        // Data
        //
        #region ---------- Data ----------

        protected string m_name = string.Empty;
        protected string m_localName = string.Empty;
        protected string m_localDescription = string.Empty;
        protected string m_returnType = string.Empty;

        protected  BuiltinType                        m_unitType;
        protected ArrayList                           m_explicitReturnTypes = new ArrayList();
        protected IPropertyValueProvider              m_valueProvider = null;
        protected string                              m_editorType =
											            Autodesk.Aec.PropertyManagement.UserInterfaceEditorType.Unspecified.ToString();
        /// <summary>
        /// New descriptors take part in comparisons by default.
        /// </summary>
        protected CompareType                         m_compareType = CompareType.Include;

        #endregion
    }
 }
