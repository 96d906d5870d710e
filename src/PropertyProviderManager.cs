using System;
using System.Collections;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement
{
	/// <summary>
	/// This class manages and creates IPropertyProviders
	/// </summary>
	public class PropertyProviderManager
	{
		/// <summary>
		/// Class defines a container that associates an IPropertyProvider and a property collection behavior. This allows the
		/// provider manager to create factories that are paired with a specific collection behavior. Whenever none existed
		/// the only option was to register a factory that depended entirely on the factory itself to know how to integrate
		/// well with other properties.
		/// </summary>
    protected class FactoryContainer
    {
      private IPropertyProviderFactory m_Factory;
      private PropertyCollectionBehaviorType m_Behavior;

      public FactoryContainer(
        IPropertyProviderFactory factory,
        PropertyCollectionBehaviorType behavior
      )
      {
        this.Factory = factory;
        this.Behavior = behavior;
      }

      public IPropertyProviderFactory Factory
      {
        get { return this.m_Factory; }
        set { this.m_Factory = value; }
      }

      public PropertyCollectionBehaviorType Behavior
      {
        get { return this.m_Behavior; }
        set { this.m_Behavior = value; }
      }

      // don't allow default constructor
      private FactoryContainer() {}
    }

    /// <summary>
    /// Keeps registration order, since lookups take the first matching container.
    /// </summary>
    protected class FactoryContainerList : List<FactoryContainer>
    {
      public FactoryContainerList() {}
    }

    /// <summary>
    /// Class defines a map of provider factories that allow a PropertyProviderManager to identify registered factories and
    /// the behavior they need to use when combining their IPropertyProviders with other properties for display.
    /// </summary>
    /// <remarks>
    /// The IPropertyProviderFactory will only be encountered when the type to which they apply is identified. For this reason
    /// the map is a direct link between a Type and a factory.
    /// </remarks>
    protected class RegisteredFactoryMap : Dictionary<System.Type, FactoryContainerList>
    {
      public RegisteredFactoryMap() {}
    }

    // This class uses a singleton pattern
    private static PropertyProviderManager instance;

    // This item just manages our registration order
    private ArrayList m_typeFactories = new ArrayList();

    // This item manages the factories that provide properties for variable sets of Type values
    private RegisteredFactoryMap m_mapTypeFactories = new RegisteredFactoryMap();

    // This item manages the factories that provide properties for variable sets of Instances
    private RegisteredFactoryMap m_mapInstanceFactories = new RegisteredFactoryMap();


		/// <summary>
		/// Contructor is private for singleton pattern
		/// </summary>
		private PropertyProviderManager()
		{
		}

		/// <summary>
		/// methof for retrieving the singleton instance
		/// </summary>
		public static PropertyProviderManager getInstance()
		{
			if ( instance == null )
				instance = new PropertyProviderManager();
			return instance;
		}

		/// <summary>
		/// Gives the custom registered factories an opportunity to look at the target objects and create a custom
		/// IPropertyProvider
		/// </summary>
		/// <param name="oiects">Collection of objecst to query for a provider</param>
		private IPropertyProvider createCustomProvider ( object  object1, object  object2, IPropertyProvider  parent )
		{
      // Instance-registered factories are tried before type-registered ones, so an instance
      // factory wins for the same type.
      IPropertyProvider customProvider = null;
      if ( ( object1 != null ) || ( object2 != null ) )
      {
        customProvider = createCustomProvider ( object1, object2, parent, m_mapInstanceFactories);
        if ( customProvider == null )
          customProvider = createCustomProvider(object1, object2, parent, m_mapTypeFactories);
      }
      return customProvider;
		}

    /// <summary>
    /// This method allows a custom IPropertyProviderFactory to be registered along with its behavior.
    /// </summary>
    /// <remarks>
    /// Type based Factories differ from Instance based ones in that they don't require that an object be
    /// used to instantiate the factore prior to registration. This means that provider manager will create
    /// and maintain a factory for the type on its behalf. When an IPropertyProvider is needed for a given
    /// Type, the most recently registered factory will be called upon to make one for us.
    /// </remarks>
    /// <param name="factoryType">Type for the new IPropertyProviderFactory class</param>
    public void registerCustomProviderFactory ( System.Type  factoryType )
    {
		  PropertyUtilities.checkNullArgument(factoryType, "factoryType");
      // Only types that implement IPropertyProviderFactory are accepted; any other type falls
      // through to the exception at the end.
      System.Type[] interfaces = factoryType.GetInterfaces();

      foreach ( System.Type targetInterface in interfaces )
      {
        if ( targetInterface == typeof ( IPropertyProviderFactory ) )
        {
          // A second registration of the same factory type throws instead of adding duplicate
          // containers.
          foreach ( System.Type registeredType in m_typeFactories )
          {
            if ( factoryType == registeredType )
              throw new ArgumentException("Custom provider factory already registered.");
          }

          // This type is an interesting one indeed. It has to implement the IPropertyProviderFactory
          // in order to be interesting to us. Now, since we don't know anything about how it was implemented
          // other than that it implements the IPropertyProviderFactory interface, this code takes a pretty
          // conservative approach to initializing a factory and recording it. It uses the native environment
          // to initialize it and then asks it fro the supportTypes information. In order to register this
          // factory, the supported types are established and then pertinent information is recorded separately
          // for each of the types it supports.
          IPropertyProviderFactory providerFactory = System.Activator.CreateInstance ( factoryType ) as IPropertyProviderFactory;
          if ( providerFactory == null )
            throw new ArgumentException("Factory type does not implement IPropertyProviderFactory.");

          PropertyCollectionBehaviorType behaviorType = providerFactory.Behavior;
          ArrayList theTypes = providerFactory.SupportedTypes;

          // originally, we'll assume the provider that was instantiated to permit access to the
          // Behavior and type information will be the one to register.
          IPropertyProviderFactory factoryToRegister = providerFactory;

          // now establish all the bread crumbs that will be used to find this factory
          // when trying to identify a provider based on object instance types.
          foreach ( System.Type supportedType in theTypes )
          {
            // A list is created on demand, so every supported type gets an entry.
            FactoryContainerList theList = findFactoryList ( supportedType, m_mapTypeFactories, true );
            if ( theList == null )
            {
              // Removes containers added for earlier supported types, so a failed registration
              // leaves no partial entries behind.
              removeFactories ( factoryType, m_mapTypeFactories );
              throw new NullReferenceException ( string.Format ("Cannot register factory {0}",factoryType.FullName ) );
            }
            // on the initial pass our decision to register the initial factory may have
            // already been shown to be a good decision. However, on subsequent passes
            // we need to create new factories to place in the containers. This also
            // goes to show that clients interested in maintaining state about the
            // behavior of the proxy should do so in the class static to consolidate
            // all instances of such proxies and share proper state information.
            if ( factoryToRegister == null ) // on subsequent passes, need other factories
              factoryToRegister = System.Activator.CreateInstance ( factoryType ) as IPropertyProviderFactory;

            if ( factoryToRegister != null )
            {
              // Each supported type gets its own factory instance.
              theList.Add ( new FactoryContainer ( factoryToRegister, behaviorType ) );
            }
            else
            {
              removeFactories ( factoryType, m_mapTypeFactories );
              throw new NullReferenceException ( string.Format ("Cannot create factory {0}",factoryType.FullName ) );
            }
            factoryToRegister = null;  // clear it before another pass
          }

          // record these guys for order preservation
          m_typeFactories.Add ( factoryType );

          // our work here is complete
          return;
        }
      }

      throw new ArgumentException( "Factory type does not implement IPropertyProviderFactory." );
    }

    /// <summary>
    /// This method unregisters Factories
    /// </summary>
    /// <param name="factoryType">The type of the factory which was used to register factories</param>
		public void unregisterCustomProviderFactory ( System.Type factoryType )
		{
      // Null and unknown types are ignored, so unregistering twice is harmless.
      if ( factoryType != null )
      {
        try
        {
          removeFactories ( factoryType, m_mapTypeFactories );
          m_typeFactories.Remove ( factoryType );
        }
        catch ( Exception )
        {
          // does not cause an error when a client improperly unregisters a factory
        }
      }
    }

    /// <summary>
    /// This method allows a custom IPropertyProviderFactory to be registered along with its behavior.
    /// </summary>
    /// <param name="factory">The IPropertyProviderFactory to register</param>
    public void registerCustomProviderFactory ( IPropertyProviderFactory  factory )
    {
		  // Instance factories are not checked for duplicates; registering the same object twice
		  // adds a second container per type.
		  PropertyUtilities.checkNullArgument(factory, "factory");

      PropertyCollectionBehaviorType behaviorType = factory.Behavior;
      ArrayList theTypes = factory.SupportedTypes;
      foreach ( System.Type supportedType in theTypes )
      {
        FactoryContainerList theList = findFactoryList ( supportedType, m_mapInstanceFactories, true );
        if ( theList == null )
        {
          removeFactories ( factory, m_mapInstanceFactories );
          throw new NullReferenceException ( string.Format ("Cannot register factory {0}", factory.ToString() ) );
        }
        theList.Add ( new FactoryContainer ( factory, behaviorType ) );
      }
    }

    /// <summary>
    /// This method unregisters Factories
    /// </summary>
    /// <param name="factory">The IPropertyProviderFactory which was used to register factories</param>
		public void unregisterCustomProviderFactory ( IPropertyProviderFactory  factory )
		{
      if ( factory != null )
      {
        try
        {
          removeFactories ( factory, m_mapInstanceFactories );
        }
        catch ( Exception )
        {
          // does not cause an error when a client improperly unregisters a factory
        }
      }
    }

    /// <summary>
    /// This method finds the FactoryContainerList associated with a given Type
    /// </summary>
    /// <param name="type">The Type used to identify the FactoryContainerList</param>
    /// <param name="map">The RegisteredFactoryMap to use when searching</param>
    /// <param name="addIfNotFound">This value indicates whether or not a new list should be created if not found</param>
    private FactoryContainerList findFactoryList ( System.Type  type, RegisteredFactoryMap  map, bool  addIfNotFound )
    {
      FactoryContainerList theList = null;

      // With addIfNotFound false a lookup never grows the map, and an unknown type returns null.
      if ( !map.ContainsKey ( type ) && addIfNotFound )
          map.Add ( type, new FactoryContainerList() );

      map.TryGetValue ( type, out theList );

      return theList;
    }

    /// <summary>
    /// This method is used to remove a list of FactoryContainers associated with a given Type
    /// </summary>
    /// <param name="type">The type of the factory that was used to identify which FactoryContainers were registered</param>
    /// <param name="map">IPropertyProviderFactoryList from which to remove the associated Factories</param>
    private void removeFactories ( System.Type factoryType, RegisteredFactoryMap  map )
    {
      // Only one matching container is removed per type list, and the break stops the foreach
      // before the changed list is enumerated again.
      System.Collections.IEnumerator etor = map.GetEnumerator();
      ArrayList removalList = new ArrayList();
      while ( etor.MoveNext() )
      {
        KeyValuePair<System.Type, FactoryContainerList> entry = (KeyValuePair<System.Type, FactoryContainerList>)etor.Current;
        foreach ( FactoryContainer container in entry.Value )
        {
          if ( container.Factory.GetType() == factoryType )
          {
            // remove this containter and mark for removal of the enclosing list
            entry.Value.Remove ( container );

            // remove the list if empty
            if ( entry.Value.Count == 0 )
              removalList.Add ( entry.Key );

            // move on to the next container
            break;
          }
        }
      }

      // now remove the empty map entries
      foreach ( System.Type emptyType in removalList )
      {
        map.Remove ( emptyType );
      }
    }

    /// <summary>
    /// This method is used to remove a list of FactoryContainers associated with a given Type
    /// </summary>
    /// <param name="type">The type of the factory that was used to identify which FactoryContainers were registered</param>
    /// <param name="map">IPropertyProviderFactoryList from which to remove the associated Factories</param>
    private void removeFactories ( IPropertyProviderFactory targetFactory, RegisteredFactoryMap map )
    {
      System.Collections.IEnumerator etor = map.GetEnumerator();
      ArrayList removalList = new ArrayList();
      while ( etor.MoveNext() )
      {
        KeyValuePair<System.Type, FactoryContainerList> entry = (KeyValuePair<System.Type, FactoryContainerList>)etor.Current;
        foreach ( FactoryContainer container in entry.Value )
        {
          if ( container.Factory == targetFactory )
          {
            // remove this containter and mark for removal of the enclosing list
            entry.Value.Remove ( container );

            // remove the list if empty
            if ( entry.Value.Count == 0 )
              removalList.Add ( entry.Key );

            // move on to the next container
            break;
          }
        }
      }

      // now remove the empty map entries
      foreach ( System.Type emptyType in removalList )
      {
        map.Remove ( emptyType );
      }
    }

    /// <summary>
    /// Helper method worker to create a singly distinguished provider
    /// </summary>
    /// <param name="object1">The target Object from Database 1</param>
    /// <param name="object2">The target Object from Database 2</param>
    /// <param name="parent">The Parent for this intented property provider</param>
    /// <param name="factoryMap">The Factory map to look through</param>
    private IPropertyProvider createCustomProvider (
      object object1, object  object2, IPropertyProvider  parent, RegisteredFactoryMap factoryMap
    )
    {
      if ( ( object1 != null ) || ( object2 != null ) )
      {
        // find the factory which most closely matches the type.
        // first try an appropriatre factory for the first object
        System.Type  type = ( object1 != null ) ? object1.GetType() : object2.GetType();

        // find all registered factories supporting this type
        FactoryContainerList theList = findFactoryList ( type, factoryMap, false );
        if ( theList != null )
        {
          // now, iterate over the collection of registered factories looking
          // for one that has been assigned the fitting behavior.
          foreach ( FactoryContainer container in theList )
          {
            // found an override guy?
            if ( container.Behavior == PropertyCollectionBehaviorType.Override )
            {
              // use it!
              IPropertyProvider  customProvider = container.Factory.createProvider ( object1, object2, parent );
              if ( customProvider == null )
                continue;
              customProvider.Behavior = container.Behavior;
              return customProvider;
            }
          }

        }
      }
      return null;
    }

    /// <summary>
    /// Helper method worker to look for and extract appending property providers
    /// </summary>
    /// <param name="object1">The target Object from Database 1</param>
    /// <param name="object2">The target Object from Database 2</param>
    /// <param name="parent">The Parent for this intented property provider</param>
    /// <param name="factoryMap">The Factory map to look through</param>
    /// <param name="providers">The array list to which to copy custom provider additons</param>
    private void createAdditionalCustomProviders (
      object object1, object  object2, IPropertyProvider  parent, RegisteredFactoryMap factoryMap,
      ref ArrayList providers
    )
    {
      // Returns with the list untouched when both objects are null.
      if ( ( object1 == null ) && ( object2 == null ) )
        return;


      // find the factory which most closely matches the type.
      // first try an appropriate factory for the first object
      System.Type  type = ( object1 != null ) ? object1.GetType() : object2.GetType();

      // iterate through the inheritance hierarchy looking for appending factories
      while ( type != null )
      {
        // find all registered factories supporting this type
        FactoryContainerList theList = findFactoryList ( type, factoryMap, false );
        if ( theList != null )
        {
          // now, iterate over the collection of registered factories looking
          // for one that has been assigned the fitting behavior.
          foreach ( FactoryContainer container in theList )
          {
            // found an override guy?
            if ( container.Behavior == PropertyCollectionBehaviorType.Append )
            {
              // get this guy
              IPropertyProvider customProvider = null;

              // avoid errors in immature class implementations
              try
              {
                customProvider = container.Factory.createProvider ( object1, object2, parent );
              }
              catch
              {}

              if ( customProvider != null )
              {
                // register the appropriate behavior with this provider card
                customProvider.Behavior = container.Behavior;
                
                // save the additional provider
                providers.Add ( customProvider );
              }
            }
          }
        }


        // try to find base class factories
        if ( type != typeof ( object ) )
          type = type.BaseType;
        else
          type = null;
      }
    }

    /// <summary>
    /// Worker to be called by ProviderManager clients to initialize new providers
    /// </summary>
    /// <param name="provider">Provider to be initialized</param>
    /// <param name="name">Name for the provider</param>
    /// <param name="displayName">Display name for the provider</param>
    private void initializeProvider ( IPropertyProvider  provider, string  name, string  displayName )
    {
      // Null name or display name becomes an empty string, so later checks against string.Empty
      // hold.
      provider.Name = ( name != null ) ? name : string.Empty; // don't allow null names
      provider.DisplayName =  ( displayName != null ) ? displayName : string.Empty; // don't allow null display names
    }

    /// <summary>
    /// This method supplies a client interested in providing property support an opportunity to do so. It
    ///	introduces the concept of a dependence on the objects for which the IPropertyProvider is
    ///	requested. The client must not hold these objects after use, but instead should retain the object id.
    /// </summary>
    /// <param name="object1">The target Object from Database 1</param>
    /// <param name="object2">The target Object from Database 2</param>
    /// <param name="parent">The Parent for this IPropertyProvider if applicable</param>
    /// <param name="displayName">The Display Name for this IPropertyProvider</param>
    /// <param name="name">The Name for this IPropertyProvider</param>
    /// <returns>Any appropriate IPropertyProvider for these items</returns>
    public IPropertyProvider createProvider (
      object object1, object  object2, string name, string displayName, IPropertyProvider  parent
    )
    {
      // The order matters: classification, then Override custom factories, collection, database
      // object and finally the generic provider; the first non-null result wins.
      IPropertyProvider provider = ClassificationCollectionPropertyProvider.createProvider ( object1, object2, parent );
      if ( provider != null )
      {
        initializeProvider ( provider, name, displayName );
        return provider;
      }

      provider = createCustomProvider ( object1, object2, parent );
      if ( provider != null )
      {
        initializeProvider ( provider, name, displayName );
        return provider;
      }

      provider = CollectionPropertyProvider.createProvider ( object1, object2, parent );
      if ( provider != null )
      {
        initializeProvider ( provider, name, displayName );
        return provider;
      }

      provider = AutocadPropertyProvider.createProvider ( object1, object2, parent );
      if ( provider != null )
      {
        initializeProvider ( provider, name, displayName );
        return provider;
      }

      provider = GenericPropertyProvider.createProvider ( object1, object2, parent );
      if ( provider != null )
      {
        initializeProvider ( provider, name, displayName );
        return provider;
      }

      // Reached only when every source returns null.
      return null;
    }

    /// <summary>
    /// This method supplies a client interested in providing extra property provider details to the
    /// standard providers the ability to do so.
    /// </summary>
    /// <param name="object1">The target Object from Database 1</param>
    /// <param name="object2">The target Object from Database 2</param>
    /// <param name="parent">The Parent for this IPropertyProvider if applicable</param>
    /// <returns>An array of additional providers to add</returns>
    public ArrayList createAdditionalProviders ( object object1, object  object2, IPropertyProvider  parent )
    {
      ArrayList providers = new ArrayList();
      if ( ( object1 != null ) || ( object2 != null ) )
      {
        // Instance factories come before type factories in the returned list.
        createAdditionalCustomProviders ( object1, object2, parent, m_mapInstanceFactories, ref providers );
        createAdditionalCustomProviders ( object1, object2, parent, m_mapTypeFactories, ref providers );
      }
      return providers;
    }
	}
}
