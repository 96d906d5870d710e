/*
 * Caches, for each pair of compared objects, the result of an equality test and the property
 * providers already built for that pair. The key is always the provider's object ids at positions
 * 0 and 1. Providers go into one of three maps chosen by their ComparablePropertiesOnly and
 * DifferencesOnly flags, and a lookup makes the same choice, so a provider built in one mode is
 * never returned for another. The first entry stored for a key is kept and later inserts for it
 * are ignored.
 */
using System;
using System.Collections.Generic;

using Autodesk.Aec.DatabaseServices;

namespace Autodesk.Aec.PropertyManagement
{
	class AutocadPropertyProviderCache
	{
		private Dictionary<AecObjectIdPair, AutocadPropertyProvider> m_mapPropertiesAll = new Dictionary<AecObjectIdPair, AutocadPropertyProvider>();
		private Dictionary<AecObjectIdPair, AutocadPropertyProvider> m_mapPropertiesDifferences = new Dictionary<AecObjectIdPair, AutocadPropertyProvider>();
		private Dictionary<AecObjectIdPair, AutocadPropertyProvider> m_mapPropertiesComparableOnly = new Dictionary<AecObjectIdPair, AutocadPropertyProvider>();
		private Dictionary<AecObjectIdPair, bool> m_mapEquality = new Dictionary<AecObjectIdPair, bool>();

		public AutocadPropertyProviderCache()
		{
		}

		public void insertEquality(AutocadPropertyProvider provider, bool equal)
		{
			if (provider == null)
			{
				throw new System.ArgumentNullException("provider");
			}
			AecObjectIdPair pair = new AecObjectIdPair(provider.objectIdAt(0), provider.objectIdAt(1));
			if (!m_mapEquality.ContainsKey(pair))
			{
				m_mapEquality.Add(pair, equal);
			}
		}

		public bool findEquality(AutocadPropertyProvider provider, out bool equal)
		{
			if (provider == null)
			{
				throw new System.ArgumentNullException("provider");
			}
			AecObjectIdPair pair = new AecObjectIdPair(provider.objectIdAt(0), provider.objectIdAt(1));
			return m_mapEquality.TryGetValue(pair, out equal);
		}

		public void insertProperties(AutocadPropertyProvider provider)
		{
			if (provider == null)
			{
				throw new System.ArgumentNullException("provider");
			}
			AecObjectIdPair pair = new AecObjectIdPair(provider.objectIdAt(0), provider.objectIdAt(1));
			// A pair whose two ids are both null is not cached.
			if (pair.FirstId.Id.IsNull && pair.SecondId.Id.IsNull)
			{
				return;
			}
			// DifferencesOnly is read only when ComparablePropertiesOnly is set, so a provider
			// with all properties lands in the all map whatever its DifferencesOnly flag.
			if (!provider.ComparablePropertiesOnly)
			{
				if (!m_mapPropertiesAll.ContainsKey(pair))
				{
					m_mapPropertiesAll[pair] = provider;
				}
			}
			else if (provider.DifferencesOnly)
			{
				if (!m_mapPropertiesDifferences.ContainsKey(pair))
				{
					m_mapPropertiesDifferences[pair] = provider;
				}
			}
			else if (!m_mapPropertiesComparableOnly.ContainsKey(pair))
			{
				m_mapPropertiesComparableOnly[pair] = provider;
			}
		}

		public AutocadPropertyProvider findProperties(AutocadPropertyProvider provider)
		{
			AutocadPropertyProvider cachedProvider = null;

			AecObjectIdPair pair = new AecObjectIdPair(provider.objectIdAt(0), provider.objectIdAt(1));
			if (!provider.ComparablePropertiesOnly)
			{
				m_mapPropertiesAll.TryGetValue(pair, out cachedProvider);
			}
			else if (provider.DifferencesOnly)
			{
				m_mapPropertiesDifferences.TryGetValue(pair, out cachedProvider);
			}
			else
			{
				m_mapPropertiesComparableOnly.TryGetValue(pair, out cachedProvider);
			}
			// A hit also needs the same Name as the requesting provider, so two providers for the
			// same objects under different names don't share an entry.
			if (cachedProvider != null && cachedProvider.Name == provider.Name)
			{
				return cachedProvider;
			}
			return null;
		}
	}
}
