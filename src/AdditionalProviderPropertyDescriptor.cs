namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// This class is used by the DCR framework to access additional PropertyProvider objects within an AcDbObject.
    /// </summary>
    public class AdditionalProviderPropertyDescriptor : SimplePropertyDescriptor, IPropertyValueProvider
    {
        protected IPropertyProvider m_provider;

        /// <summary>
        /// This class is is used by the DCR framework to access additional PropertyProvider objects within an AcDbObject.
        /// </summary>
        protected AdditionalProviderPropertyDescriptor()
        {
        }

        /// <summary>
        /// Use this constructor to access any additional PropertyProvider objects within an AcDbObject.
        /// </summary>
        public AdditionalProviderPropertyDescriptor(IPropertyProvider provider) : 
            base(provider.Name)
        {
            // The provider must not be null, because its Name is read for the base constructor
            // before the body runs.
            initialize(provider);
        }

        /// <summary>
        /// Use this constructor to access any additional PropertyProvider objects within an AcDbObject.
        /// </summary>
        public AdditionalProviderPropertyDescriptor(IPropertyProvider provider,
            string internalName) :
            base(internalName)
        {
            initialize(provider);
        }

        /// <summary>
        /// Use this constructor to access any additional PropertyProvider objects within an AcDbObject.
        /// </summary>
        public AdditionalProviderPropertyDescriptor(IPropertyProvider provider,
            string internalName,
            string displayName) :
            base(internalName, displayName)
        {
            initialize(provider);
        }

        /// <summary>
        /// Use this constructor to access any additional PropertyProvider objects within an AcDbObject.
        /// </summary>
        public AdditionalProviderPropertyDescriptor(IPropertyProvider provider,
            string internalName, string displayName, string description) :
            base(internalName, displayName, description)
        {
            initialize(provider);
        }

        /// <summary>
        /// All public constructors end here. The descriptor registers itself as its own value
        /// provider, so reading this property yields the stored provider object, not a value taken
        /// from the target object.
        /// </summary>
        private void initialize(IPropertyProvider provider)
        {
            m_provider = provider;
            ValueProvider = this;
        }

        /// <summary>
        /// Returns the property provider held by this descriptor.
        /// </summary>
        public virtual object getPropertyValue(object obj)
        {
            // The argument is ignored. Every object queried gets the same provider that was stored
            // at construction.
            return m_provider;
        }

        /// <summary>
        /// This method sets the value provider for this property.
        /// </summary>
        private void initializeValueProvider()
        {
            ValueProvider = this;
        }
    }
}
