/*
 * Compares and collects properties of a pair of drawing objects, each held by an
 * AutocadObjectProperties at index 0 or 1. The equivalence checks settle null cases first: two
 * null sides match, and exactly one null side differs. Otherwise CacheManager is consulted first.
 * On a miss, both objects are opened in separate transactions, started in order 1 then 2 and
 * committed, aborted and disposed in reverse. The outcome is then stored back in the cache.
 * Earlier collections can be adopted through useCachedPropertiesFrom, and Append providers come
 * from PropertyProviderManager.
 */
using System;
using System.Collections;
using System.ComponentModel;

using ObjectId = Autodesk.Aec.DatabaseServices.ObjectId;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement
{
	/// <summary>
	/// Summary description for AutocadPropertyProvider.
	/// </summary>
	public class AutocadPropertyProvider : ProviderBase
	{
		public AutocadPropertyProvider ()
		{}

		public AutocadPropertyProvider ( bool  exactEquivalence )
		: base ( exactEquivalence )
		{
      // Both sides start with empty ids, so this provider is null on both sides until targets are
      // set.
      Autodesk.Aec.DatabaseServices.ObjectId objId = new Autodesk.Aec.DatabaseServices.ObjectId();
		  initializeObjects ( objId, objId );
		}

		public AutocadPropertyProvider (
			Autodesk.Aec.DatabaseServices.ObjectId  objId1, Autodesk.Aec.DatabaseServices.ObjectId  objId2
			)
		{
			initializeObjects ( objId1, objId2 );
		}

		public AutocadPropertyProvider (
			Autodesk.Aec.DatabaseServices.ObjectId  objId1,
			Autodesk.Aec.DatabaseServices.ObjectId  objId2,
			bool  exactEquivalence
			)
		: base ( exactEquivalence )
		{
			initializeObjects ( objId1, objId2 );
		 }

		protected AutocadPropertyProvider (
			Autodesk.Aec.DatabaseServices.ObjectId  objId1,
			Autodesk.Aec.DatabaseServices.ObjectId  objId2,
			IPropertyProvider  parentProvider
			)
		: base ( parentProvider )
		{
			initializeObjects ( objId1, objId2 );
		}

		protected AutocadPropertyProvider (
			Autodesk.AutoCAD.DatabaseServices.ObjectId  objId1,
			Autodesk.AutoCAD.DatabaseServices.ObjectId  objId2,
			IPropertyProvider  parentProvider
			)
		: base ( parentProvider )
		{
			initializeObjects (
        PropertyUtilities.asAecObjectId (objId1), PropertyUtilities.asAecObjectId (objId2)
      );
		}

		public ObjectId objectIdAt ( int  index )
		{
      switch ( index )
			{
				case 0 :
          // Only indexes 0 and 1 exist; any other index throws.
          return (m_objProps1 as AutocadObjectProperties).TargetObjectId;
        case 1 :
          return (m_objProps2 as AutocadObjectProperties).TargetObjectId;
        default : throw new ArgumentException();
			}
		}

		public override bool collectPropertyDescriptors()
		{
			bool success = base.collectPropertyDescriptors();
			if ( success && ( Name == string.Empty ) && ( ParentProvider == null ) )
			{
				Name = ClassTypeName;
				DisplayName = ClassTypeDisplayName;		
			}
			return success;
		}

		public override bool areEquivalent ()
		{
			bool obj1IsNull = m_objProps1.isObjectNull ();
			bool obj2IsNull = m_objProps2.isObjectNull ();

			// Example: side 0 null and side 1 set gives true XOR false, so the pair differs
			// without consulting the base class.
			if ( obj1IsNull && obj2IsNull )
				return true;
			else if ( obj1IsNull ^ obj2IsNull )
				return false;
			else
				return base.areEquivalent();
		}

		public override bool arePropertiesEquivalent ()
		{
			bool obj1IsNull = m_objProps1.isObjectNull ();
			bool obj2IsNull = m_objProps2.isObjectNull ();

			if ( obj1IsNull && obj2IsNull )
				return true;
			else if ( obj1IsNull ^ obj2IsNull )
				return false;
			else
			{
				bool succeeded = false;
				// A cached verdict for this pair returns at once, without opening either object.
				if ( CacheManager.findEquality ( this, out succeeded ) )
					return succeeded;

				AutocadObjectProperties objProp1 = m_objProps1 as AutocadObjectProperties;
				AutocadObjectProperties objProp2 = m_objProps2 as AutocadObjectProperties;
				
				// The same id on both sides is equivalent by definition; this return comes before
				// the cache insert at the end, so it is not cached.
				if (objProp1.TargetObjectId == objProp2.TargetObjectId)
				    return true;
				
				// A transaction manager is looked up per id and a transaction started on each
				// before either object is opened.
				TransactionManager transMgr1 = PropertyUtilities.getTransactionManager ( objProp1.TargetObjectId.Id );
				Transaction trans1 = PropertyUtilities.startTransaction ( transMgr1 );

				TransactionManager transMgr2 = PropertyUtilities.getTransactionManager ( objProp2.TargetObjectId.Id );
				Transaction trans2 = PropertyUtilities.startTransaction ( transMgr2 );
				try
				{
					DBObject obj1 = PropertyUtilities.getObject ( objProp1.TargetObjectId, transMgr1 );
					DBObject obj2 = PropertyUtilities.getObject ( objProp2.TargetObjectId, transMgr2 );
					succeeded = impArePropertiesEquivalent ( obj1, obj2 );

					// Commits run in reverse order of starting, so the second transaction ends
					// first.
					PropertyUtilities.commit ( trans2 );
					PropertyUtilities.commit ( trans1 );
				}
				catch
				{
					PropertyUtilities.abort ( trans2 );
					PropertyUtilities.abort ( trans1 );
				}
				finally
				{
					PropertyUtilities.dispose ( trans2 );
					PropertyUtilities.dispose ( trans1 );
				}
				// Storing the verdict lets later comparisons of the same pair return from
				// findEquality above.
				CacheManager.insertEquality ( this, succeeded );

				return succeeded;
			}
		}

		public override bool collectValues()
		{
			// avoid an extra opens and closes when this object has been collected before
			AutocadPropertyProvider  cachedProvider = null;
			// On a cache hit the earlier provider's collections are adopted, and since
			// useCachedPropertiesFrom returns true, neither object is opened.
			if ( CacheManager.findProperties ( this, out cachedProvider ) && useCachedPropertiesFrom ( cachedProvider ) )
					return true;

			AutocadObjectProperties objProp1 = m_objProps1 as AutocadObjectProperties;
			AutocadObjectProperties objProp2 = m_objProps2 as AutocadObjectProperties;

			bool success = true;

			TransactionManager transMgr1 = PropertyUtilities.getTransactionManager ( objProp1.TargetObjectId.Id );
			Transaction trans1 = PropertyUtilities.startTransaction ( transMgr1 );

			TransactionManager transMgr2 = PropertyUtilities.getTransactionManager ( objProp2.TargetObjectId.Id );
			Transaction trans2 = PropertyUtilities.startTransaction ( transMgr2 );
			try
			{
				DBObject obj1 = PropertyUtilities.getObject ( objProp1.TargetObjectId, transMgr1 );
				DBObject obj2 = PropertyUtilities.getObject ( objProp2.TargetObjectId, transMgr2 );

				success = collectValues ( obj1, obj2 );

				PropertyUtilities.commit ( trans2 );
				PropertyUtilities.commit ( trans1 );
			}
			catch
			{
				// Any exception marks the collection failed, so nothing is cached for this pair.
				success = false;
				PropertyUtilities.abort ( trans2 );
				PropertyUtilities.abort ( trans1 );
			}
			finally
			{
				PropertyUtilities.dispose ( trans2 );
				PropertyUtilities.dispose ( trans1 );
			}

			if ( success )
				CacheManager.insertProperties ( this );
			return success;
		}

		public override int indexOf ( object obj )
		{
			if ( obj is ObjectId )
			{
				ObjectId objId = obj as ObjectId;
				AutocadObjectProperties objProp1 = m_objProps1 as AutocadObjectProperties;
				AutocadObjectProperties objProp2 = m_objProps2 as AutocadObjectProperties;

				// Direct targets are checked before cached root targets. Example: an id that is
				// side 1's target and also cached on side 0 maps to 1.
				if ( objId == objProp1.TargetObjectId )
					return 0;
				else if ( objId == objProp2.TargetObjectId )
					return 1;
				else if ( objProp1.hasCachedTargetObject ( objId ) )
					return 0;
				else if ( objProp2.hasCachedTargetObject ( objId ) )
					return 1;
			}
			return -1;
		}

		private void initializeObjects (
			Autodesk.Aec.DatabaseServices.ObjectId  objId1,
			Autodesk.Aec.DatabaseServices.ObjectId  objId2
			)
		{
      if ( ParentProvider != null )
      {
			  // Each child side is linked to the parent's properties for the same index, keeping
			  // side 0 under side 0 and side 1 under side 1.
			  m_objProps1 = new AutocadObjectProperties ( objId1, ParentProvider.objectPropertiesAt ( 0 ) );
			  m_objProps2 = new AutocadObjectProperties ( objId2, ParentProvider.objectPropertiesAt ( 1 ) );
      }
			else
			{
			  m_objProps1 = new AutocadObjectProperties ( objId1 );
			  m_objProps2 = new AutocadObjectProperties ( objId2 );
        // transferCommonProperties runs only for a provider without a parent.
        transferCommonProperties();
			}
		}

    /// <summary>
    /// returns false if and only if both objects have valid ObjectIds
    /// </summary>
		public override bool areObjectsNull ()
		{
			AutocadObjectProperties objProp1 = m_objProps1 as AutocadObjectProperties;
			AutocadObjectProperties objProp2 = m_objProps2 as AutocadObjectProperties;
			return ( objProp1.TargetObjectId.Id.IsNull ) || ( objProp2.TargetObjectId.Id.IsNull );
		}

		protected override void collectAdditionalProviders (
      object obj1, object obj2
    )
    {
		  // only collect these guys once per instance.
		  if ( m_additionalProviders != null ) return;

      // get the normal providers from the base class
      base.collectAdditionalProviders ( obj1, obj2 );
      
      // get the custom ones if we can
		  AutocadObjectProperties objProp1 = m_objProps1 as AutocadObjectProperties;
		  AutocadObjectProperties objProp2 = m_objProps2 as AutocadObjectProperties;

      // The manager takes the type of the first non-null id and walks it up to object. For every
      // factory with Append behavior it collects a provider, instance-registered factories before
      // type-registered ones. A factory that throws or returns null is skipped.
      PropertyProviderManager providerManager = PropertyProviderManager.getInstance();
      // getInstance never returns null, so the else branch is not taken.
      if ( providerManager != null )
      {
        // optionally, get any additional providers
        ArrayList customProviders =
          providerManager.createAdditionalProviders (
            objProp1.TargetObjectId, objProp2.TargetObjectId, this
          );

        // let the client's custom provider use the same indicators that
        // clients are using on the container provider.
        foreach ( IPropertyProvider customProvider in customProviders )
        {
          customProvider.DifferencesOnly = this.DifferencesOnly;
          customProvider.AllowNullObjects = this.AllowNullObjects;
          customProvider.ComparablePropertiesOnly = this.ComparablePropertiesOnly;
          
          m_additionalProviders.Add ( customProvider );
        }
      }
      else
      {
        m_additionalProviders = new System.Collections.ArrayList();
      }
    }

		/// <summary>
		/// Adopts the cached provider's data side by side, along with its additional providers; it
		/// always reports success.
		/// </summary>
		protected bool useCachedPropertiesFrom ( AutocadPropertyProvider  cachedProvider )
		{
			AutocadObjectProperties objProp1 = m_objProps1 as AutocadObjectProperties;
			AutocadObjectProperties objProp2 = m_objProps2 as AutocadObjectProperties;

			objProp1.useCachedPropertiesFrom ( cachedProvider.m_objProps1 );
			objProp2.useCachedPropertiesFrom ( cachedProvider.m_objProps2 );
			// Taking the cached provider's AdditionalProviders means collectAdditionalProviders
			// returns early whenever that value is non-null.
			m_additionalProviders = cachedProvider.AdditionalProviders;

			return true;
		}

		internal static AutocadPropertyProvider createProvider (
			object  subObject1, object  subObject2, IPropertyProvider  parent
			)
		{
			ObjectId objId1 = resolveObjectId ( subObject1 );
			ObjectId objId2 = resolveObjectId ( subObject2 );

			// A provider is returned when at least one side resolves to a real id. Example: a
			// non-id object paired with a valid id gives a provider whose side 0 is null.
			if ( objId1.Id.IsNull && objId2.Id.IsNull )
				return null;
			return new AutocadPropertyProvider ( objId1, objId2, parent );
		}

		private static Autodesk.Aec.DatabaseServices.ObjectId resolveObjectId (
			object  obj
			)
		{
			// Both id kinds are accepted. A null id of either kind, or any other object, falls
			// through to an id wrapping ObjectId.Null, so callers never receive a null reference.
			if ( PropertyUtilities.isObjectId ( obj ) )
			{
				Autodesk.AutoCAD.DatabaseServices.ObjectId objId =
					(Autodesk.AutoCAD.DatabaseServices.ObjectId) obj;
				if ( !objId.IsNull )
					return PropertyUtilities.asAecObjectId ( objId );
			}
			else if ( PropertyUtilities.isAecObjectId ( obj ) )
			{
				ObjectId objId = obj as ObjectId;
				if ( !objId.Id.IsNull )
					return objId;
			}
			// bottom line
			return new Autodesk.Aec.DatabaseServices.ObjectId (
        Autodesk.AutoCAD.DatabaseServices.ObjectId.Null
      );
		}
	}
}
