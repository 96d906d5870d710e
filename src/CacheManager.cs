/*
 * Static entry point to the descriptor, name and provider caches of this namespace. Each store is
 * created lazily by its initialize method on first use, and clearAll sets every one back to null,
 * so the next call rebuilds an empty store. Type-keyed stores hold class, enumeration and property
 * descriptors, and two string-keyed maps hold names and counts. Provider caches are kept one per
 * drawing: the key is the block table id of the database owning the provider's first non-null
 * object id, so clearProviderCache with that id drops everything cached for that drawing.
 */
using Autodesk.Aec.DatabaseServices;

using Autodesk.Aec.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Aec.PropertyManagement
{
	public class CacheManager
	{
		public enum CacheType { Class, Enumeration, PropertyDescriptors };
		/// <summary>
		/// Also returns true, with a null descriptor, when the type was recorded through
		/// insert(Type, CacheType.Class).
		/// </summary>
		public static bool find(Type type, out ClassDescriptor desc)
		{
			initializeClassMap();
			return m_classCache.find(type, out desc);
		}

		public static bool find(Type type, out EnumerationDescriptor desc)
		{
			initializeEnumMap();
			return m_enumCache.find(type, out desc);
		}

		public static bool findDllName(string orgName, out string newName)
		{
			initializeDllNamesMap();
			return m_mapDllNames.TryGetValue(orgName, out newName);
		}

		public static bool findPropString(string orgName, out int nCount)
		{
			initializePropStringsMap();
			return m_mapPropStrings.TryGetValue(orgName, out nCount);
		}

		internal static PropertyDescriptorCacheItem findPropertyDescriptors(System.Type type, bool comparablePropertiesOnly)
		{
			initializePropMap();
			return m_propCache.find(type, comparablePropertiesOnly);
		}

		public static void insert(Type type, ClassDescriptor desc)
		{
			initializeClassMap();
			m_classCache.insert(type, desc);
		}

		public static void insert(Type type, EnumerationDescriptor desc)
		{
			initializeEnumMap();
			m_enumCache.insert(type, desc);
		}

		public static void insertDllName(string orgName, string newName)
		{
			initializeDllNamesMap();
			// Unlike the descriptor caches, a later insert for the same name replaces the earlier
			// value; insertPropString behaves the same way.
			m_mapDllNames[orgName] = newName;
		}

		public static void insertPropString(string orgName, int nCount)
		{
			initializePropStringsMap();
			m_mapPropStrings[orgName] = nCount;
		}

		public static void insertPropertyDescriptors(System.Type type, ArrayList propertyDescriptors, ArrayList classHierarchy, bool comparablePropertiesOnly)
		{
			initializePropMap();
			m_propCache.insert(type, propertyDescriptors, classHierarchy, comparablePropertiesOnly);
		}

		/// <summary>
		/// Records the type in the cache's plain type list, so a later find for it succeeds with a
		/// null descriptor. Property descriptors can't be recorded this way and raise
		/// ArgumentException.
		/// </summary>
		public static void insert(Type type, CacheType cache)
		{
			if (cache == CacheType.Class)
			{
				initializeClassMap();
				m_classCache.insert(type);
			}
			else if (cache == CacheType.Enumeration)
			{
				initializeEnumMap();
				m_enumCache.insert(type);
			}
			else if (cache == CacheType.PropertyDescriptors)
			{
				throw new ArgumentException("insert with an arraylist of property descriptors only");
			}
		}

		public static void insertEquality(AutocadPropertyProvider provider, bool equal)
		{
			AutocadPropertyProviderCache theCache = getCache(provider, true);
			if (theCache != null)
			{
				theCache.insertEquality(provider, equal);
			}
		}

		/// <summary>
		/// Looks up without creating a cache; when no cache exists for the drawing, or neither
		/// object id is set, it returns false and sets equal to true.
		/// </summary>
		public static bool findEquality(AutocadPropertyProvider provider, out bool equal)
		{
			AutocadPropertyProviderCache theCache = getCache(provider, false);
			if (theCache != null)
			{
				return theCache.findEquality(provider, out equal);
			}
			equal = true;
			return false;
		}

		public static void insertProperties(AutocadPropertyProvider provider)
		{
			AutocadPropertyProviderCache theCache = getCache(provider, true);
			if (theCache != null)
			{
				theCache.insertProperties(provider);
			}
		}

		/// <summary>
		/// Unlike findEquality, this creates an empty cache for the drawing if none exists, though
		/// the result of that first call is still a miss.
		/// </summary>
		public static bool findProperties(AutocadPropertyProvider provider, out AutocadPropertyProvider cachedProvider)
		{
			cachedProvider = null;
			AutocadPropertyProviderCache theCache = getCache(provider, true);
			if (theCache != null)
			{
				cachedProvider = theCache.findProperties(provider);
			}
			return cachedProvider != null;
		}

		public static void clearProviderCache(Autodesk.AutoCAD.DatabaseServices.ObjectId objIdBlockTable)
		{
			if (m_mapProviderCache != null)
			{
				m_mapProviderCache.Remove(objIdBlockTable);
			}
		}
		public static void clearAll()
		{
			if (m_classCache != null)
			{
				m_classCache = null;
			}
			if (m_enumCache != null)
			{
				m_enumCache = null;
			}
			if (m_propCache != null)
			{
				m_propCache = null;
			}
			if (m_mapProviderCache != null)
			{
				m_mapProviderCache = null;
			}
			if (m_mapDllNames != null)
			{
				m_mapDllNames = null;
			}
			if (m_mapPropStrings != null)
			{
				m_mapPropStrings = null;
			}
		}

		private CacheManager()
		{
		}

		/// <summary>
		/// Returns null when neither of the provider's object ids is set, which turns the insert
		/// and find calls above into no-ops. When createCache is true and the block table has no
		/// cache yet, a new empty one is added and then read back.
		/// </summary>
		private static AutocadPropertyProviderCache getCache(AutocadPropertyProvider provider, bool createCache)
		{
			if (provider == null)
			{
				throw new System.ArgumentNullException("provider");
			}

			AutocadPropertyProviderCache theCache = null;
			Autodesk.AutoCAD.DatabaseServices.ObjectId blockTableId = getBlockTable(provider);
			if (!blockTableId.IsNull)
			{
				initializeProviderCache();
				m_mapProviderCache.TryGetValue(blockTableId, out theCache);
				if ((theCache == null) && createCache)
				{
					m_mapProviderCache.Add(blockTableId, new AutocadPropertyProviderCache());
					m_mapProviderCache.TryGetValue(blockTableId, out theCache);
				}
			}
			return theCache;
		}

		/// <summary>
		/// Same lookup from two raw ids, except that it throws ArgumentNullException when both ids
		/// are null instead of returning null.
		/// </summary>
		private static AutocadPropertyProviderCache getCache(Autodesk.Aec.DatabaseServices.ObjectId obj1, Autodesk.Aec.DatabaseServices.ObjectId obj2, bool createCache)
		{
			if (((obj1 == null) && (obj2 == null)) || (obj1.Id.IsNull && obj2.Id.IsNull))
			{
				throw new System.ArgumentNullException("obj1 && obj2");
			}

			AutocadPropertyProviderCache theCache = null;
			Autodesk.AutoCAD.DatabaseServices.ObjectId blockTableId = getBlockTable(obj1, obj2);
			if (!blockTableId.IsNull)
			{
				initializeProviderCache();
				m_mapProviderCache.TryGetValue(blockTableId, out theCache);
				if ((theCache == null) && createCache)
				{
					m_mapProviderCache.Add(blockTableId, new AutocadPropertyProviderCache());
					m_mapProviderCache.TryGetValue(blockTableId, out theCache);
				}
			}
			return theCache;
		}

		private static Autodesk.AutoCAD.DatabaseServices.ObjectId getBlockTable(AutocadPropertyProvider provider)
		{
			Autodesk.Aec.DatabaseServices.ObjectId obj1 = provider.objectIdAt(0);
			Autodesk.Aec.DatabaseServices.ObjectId obj2 = provider.objectIdAt(1);
			return getBlockTable(obj1, obj2);
		}

		/// <summary>
		/// Uses obj1's database and falls back to obj2 when obj1's id is null, e.g. when only the
		/// second object exists its drawing's block table is the key. Both null gives
		/// ObjectId.Null.
		/// </summary>
		private static Autodesk.AutoCAD.DatabaseServices.ObjectId getBlockTable(Autodesk.Aec.DatabaseServices.ObjectId obj1, Autodesk.Aec.DatabaseServices.ObjectId obj2)
		{
			Autodesk.AutoCAD.DatabaseServices.ObjectId objId = obj1.Id;
			if (objId.IsNull)
			{
				objId = obj2.Id;
			}
			if (!objId.IsNull)
			{
				return objId.Database.BlockTableId;
			}
			return Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
		}

		private static void initializeClassMap()
		{
			if (m_classCache == null)
			{
				m_classCache = new ClassDescriptorCache();
			}
		}

		private static void initializeEnumMap()
		{
			if (m_enumCache == null)
			{
				m_enumCache = new EnumerationDescriptorCache();
			}
		}

		private static void initializePropMap()
		{
			if (m_propCache == null)
			{
				m_propCache = new PropertyDescriptorCache();
			}
		}

		private static void initializeProviderCache()
		{
			if (m_mapProviderCache == null)
			{
				m_mapProviderCache = new Dictionary<Autodesk.AutoCAD.DatabaseServices.ObjectId, AutocadPropertyProviderCache>();
			}
		}

		private static void initializeDllNamesMap()
		{
			if (m_mapDllNames == null)
			{
				m_mapDllNames = new Dictionary<string, string>();
			}
		}

		private static void initializePropStringsMap()
		{
			if (m_mapPropStrings == null)
			{
				m_mapPropStrings = new Dictionary<string, int>();
			}
		}

		/// <summary>
		/// All six stores start null and are filled on demand by the initialize methods.
		/// </summary>
		private static ClassDescriptorCache m_classCache = null;
		private static EnumerationDescriptorCache m_enumCache = null;
		private static PropertyDescriptorCache m_propCache = null;
		private static Dictionary<Autodesk.AutoCAD.DatabaseServices.ObjectId, AutocadPropertyProviderCache> m_mapProviderCache = null;
		private static Dictionary<string, string> m_mapDllNames = null;
		private static Dictionary<string, int> m_mapPropStrings = null;
	}
}
