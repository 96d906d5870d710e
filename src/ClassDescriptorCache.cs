/*
 * Maps types to class descriptors on top of the base type list. find checks that list first and
 * reports a hit with a null descriptor, then looks in the dictionary; insert keeps the first
 * descriptor stored for a type.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.Aec.PropertyManagement
{
	class ClassDescriptorCache : CacheBase
	{
		private Dictionary<Type, ClassDescriptor> m_mapTypeToClassDesc = new Dictionary<Type, ClassDescriptor>();

		public ClassDescriptorCache()
		{
		}

		public void insert(Type type, ClassDescriptor desc)
		{
			if (!m_mapTypeToClassDesc.ContainsKey(type))
			{
				m_mapTypeToClassDesc[type] = desc;
			}
		}

		public bool find(Type type, out ClassDescriptor desc)
		{
			desc = null;
			if (base.find(type))
			{
				return true;
			}

			ClassDescriptor foundDesc = null;
			if (m_mapTypeToClassDesc.TryGetValue(type, out foundDesc))
			{
				desc = foundDesc;
				return true;
			}
			return false;
		}
	}
}
