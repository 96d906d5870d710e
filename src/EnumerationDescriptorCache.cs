/*
 * Maps types to enumeration descriptors on top of the base type list. find checks that list first
 * and reports a hit with a null descriptor, then looks in the dictionary; insert keeps the first
 * descriptor stored for a type.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Aec.PropertyManagement
{
	class EnumerationDescriptorCache : CacheBase
	{
		private Dictionary<Type, EnumerationDescriptor> m_mapTypeToEnumDesc = new Dictionary<Type, EnumerationDescriptor>();

		public EnumerationDescriptorCache()
		{
		}

		public void insert(Type type, EnumerationDescriptor desc)
		{
			if (!m_mapTypeToEnumDesc.ContainsKey(type))
			{
				m_mapTypeToEnumDesc[type] = desc;
			}
		}

		public bool find(Type type, out EnumerationDescriptor desc)
		{
			desc = null;
			if (base.find(type))
			{
				return true;
			}

			EnumerationDescriptor foundDesc = null;
			if (m_mapTypeToEnumDesc.TryGetValue(type, out foundDesc))
			{
				desc = foundDesc;
				return true;
			}
			return false;
		}
	}
}
