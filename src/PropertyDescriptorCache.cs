/*
 * Caches, for each type, the property descriptors and class hierarchy found for it, in separate
 * maps for the comparable-only and full sets. insert checks every element's type before storing
 * anything, and the first item stored for a type and mode is kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Aec.PropertyManagement
{
	class PropertyDescriptorCacheItem
	{
		public PropertyDescriptorCacheItem(ArrayList propertyDescriptors, ArrayList classHierarchy)
		{
			// The descriptor list is shallow-copied here and on every read, so callers can add or
			// remove entries in their copy without changing the cache, though the descriptor
			// objects themselves are shared.
			m_propDescs = propertyDescriptors.Clone() as ArrayList;
			// The hierarchy list is stored and returned as given, not copied.
			m_classHierarchy = classHierarchy;
		}

		public ArrayList PropertyDescriptors
		{
			get
			{
				return m_propDescs.Clone() as ArrayList;
			}
		}

		public ArrayList ClassHierarchy
		{
			get
			{
				return m_classHierarchy;
			}
		}

		// prevent access to the default constructor.
		private PropertyDescriptorCacheItem()
		{
		}

		private ArrayList m_propDescs = new ArrayList();
		private ArrayList m_classHierarchy = new ArrayList();
	}

	class PropertyDescriptorCache
	{
		Dictionary<Type, PropertyDescriptorCacheItem> m_mapPropertiesAll = new Dictionary<Type, PropertyDescriptorCacheItem>();
		Dictionary<Type, PropertyDescriptorCacheItem> m_mapPropertiesComparableOnly = new Dictionary<Type, PropertyDescriptorCacheItem>();

		public PropertyDescriptorCache()
		{
		}

		public void insert(Type type, ArrayList propertyDescriptors, ArrayList classHierarchy, bool comparablePropertiesOnly)
		{
			if (type == null)
			{
				throw new System.ArgumentNullException("type");
			}
			if (propertyDescriptors == null)
			{
				throw new System.ArgumentNullException("propertyDescriptors");
			}
			if (classHierarchy == null)
			{
				throw new System.ArgumentNullException("classHierarchy");
			}

			// Any element that isn't an IPropertyDescriptor aborts with ArgumentException before
			// anything is cached.
			foreach (object item in propertyDescriptors)
			{
				if (!(item is IPropertyDescriptor))
				{
					throw new System.ArgumentException("propertyDescriptors");
				}
			}
			foreach (object obj in classHierarchy)
			{
				if (!(obj is ClassDescriptor))
				{
					throw new System.ArgumentException("classHierarchy");
				}
			}
			PropertyDescriptorCacheItem cacheItem = new PropertyDescriptorCacheItem(propertyDescriptors, classHierarchy);
			if (comparablePropertiesOnly)
			{
				if (!m_mapPropertiesComparableOnly.ContainsKey(type))
				{
					m_mapPropertiesComparableOnly[type] = cacheItem;
				}
			}
			else if (!m_mapPropertiesAll.ContainsKey(type))
			{
				m_mapPropertiesAll[type] = cacheItem;
			}

		}

		public PropertyDescriptorCacheItem find(Type type, bool comparablePropertiesOnly)
		{
			PropertyDescriptorCacheItem cacheItem = null;
			if (comparablePropertiesOnly)
			{
				m_mapPropertiesComparableOnly.TryGetValue(type, out cacheItem);
			}
			else
			{
				m_mapPropertiesAll.TryGetValue(type, out cacheItem);
			}
			// Null when the type has not been cached for the requested mode.
			return cacheItem;
		}
	}
}
