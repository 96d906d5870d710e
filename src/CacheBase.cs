/*
 * Keeps a list of types recorded without a descriptor; insert adds a type only if it is absent,
 * and find scans the list for the same Type.
 */
using System;
using System.Collections;

namespace Autodesk.Aec.PropertyManagement
{
	abstract class CacheBase
	{
		public void insert(Type type)
		{
			if (!find(type))
			{
				m_noXMLTypes.Add(type);
			}
		}

		protected bool find(Type type)
		{
			bool found = false;
			foreach (Type item in m_noXMLTypes)
			{
				if (item == type)
				{
					found = true;
					break;
				}
			}

			return found;
		}

		private ArrayList m_noXMLTypes = new ArrayList();
	}
}
