/*
 * Compares two classification collections by wrapping each side in
 * ClassificationCollectionObjectProperties. When nested under a parent provider, each side is
 * linked to the parent's object properties at the same position; a provider without a parent
 * instead calls transferCommonProperties on its pair. createProvider builds a nested provider only
 * when at least one side holds a usable collection.
 */
using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.Geometry;

namespace Autodesk.Aec.PropertyManagement
{
	public class ClassificationCollectionPropertyProvider : CollectionPropertyProvider
	{
		public ClassificationCollectionPropertyProvider()
		{
		}

		public ClassificationCollectionPropertyProvider(bool exactEquivalence)
			: base(exactEquivalence)
		{
		}

		public ClassificationCollectionPropertyProvider(object obj1, object obj2)
		{
			initializeObjects(obj1, obj2);
		}

		public ClassificationCollectionPropertyProvider(object obj1, object obj2, bool exactEquivalence)
			: base(exactEquivalence)
		{
			initializeObjects(obj1, obj2);
		}

		protected ClassificationCollectionPropertyProvider(object obj1, object obj2, IPropertyProvider parentProvider)
			: base(obj1, obj2, parentProvider)
		{
			initializeObjects(obj1, obj2);
		}

		private void initializeObjects(object obj1, object obj2)
		{
			if (ParentProvider != null)
			{
				m_objProps1 = new ClassificationCollectionObjectProperties(obj1, ParentProvider.objectPropertiesAt(0));
				m_objProps2 = new ClassificationCollectionObjectProperties(obj2, ParentProvider.objectPropertiesAt(1));
			}
			else
			{
				m_objProps1 = new ClassificationCollectionObjectProperties(obj1);
				m_objProps2 = new ClassificationCollectionObjectProperties(obj2);
				transferCommonProperties();
			}
		}


		internal static ClassificationCollectionPropertyProvider createProvider(object subObject1, object subObject2, IPropertyProvider parent)
		{
			// One missing or empty side is allowed, e.g. a collection of three items against null
			// still yields a provider.
			if (isValid(subObject1) || isValid(subObject2))
			{
				return new ClassificationCollectionPropertyProvider(subObject1, subObject2, parent);
			}
			return null;
		}

		internal static bool isValid(object obj)
		{
			if (obj != null)
			{
				// The exact type test excludes subclasses of ClassificationCollection, and a
				// collection with zero items counts as not valid.
				if (obj.GetType() == typeof(ClassificationCollection))
				{
					ClassificationCollection col = obj as ClassificationCollection;
					if (col.Count > 0)
					{
						return true;
					}
				}
			}
			return false;
		}
	}
}
