/*
 * Exposes the items of an enumerable object as indexed properties. collectPropertyDescriptors
 * locates one descriptor for the items and creates one CollectionPropertyDescriptor per item, and
 * collectValues then walks the collection in step with that list to pair each descriptor with its
 * item. Changing the target through setTargetObject discards the cached types, descriptors and
 * values so they are rebuilt for the new object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Autodesk.Aec.PropertyManagement
{
	public class CollectionObjectProperties : PropertiesBase
	{
		private object m_obj;

		public CollectionObjectProperties()
		{
		}

		public CollectionObjectProperties(object obj)
		{
			setTargetObject(obj);
		}

		public CollectionObjectProperties(object obj, IObjectProperties parent)
			: base(parent)
		{
			setTargetObject(obj);
		}

		public override void getTypes()
		{
			getTypes(m_obj, ref m_types);
		}

		public override void collectPropertyDescriptors()
		{
			// Descriptors are built once per target; setTargetObject sets the list back to null
			// when the target changes.
			if (m_properties != null)
			{
				return;
			}

			m_properties = new ArrayList();
			
			if (m_obj == null)
			{
				return;
			}

			IEnumerable collection = m_obj as IEnumerable;
			IEnumerator enumObj = collection.GetEnumerator();
			int numItems = 0;
			// ICollection gives the count directly; other enumerables are walked once just to
			// count, e.g. a sequence of four items yields four descriptors.
			if (collection is ICollection)
			{
				ICollection objCollection = collection as ICollection;
				numItems = objCollection.Count;
			}
			else
			{
				while (enumObj.MoveNext())
				{
					++numItems;
				}
			}

			PropertyDescriptor theProp = locatePropertyDescriptor();
			if (theProp != null)
			{
				// Every item shares one descriptor, so either all items or none are listed when
				// only comparable properties are wanted.
				if (!ComparablePropertiesOnly || theProp.UsedInCompare)
				{
					for (int ii = 0; ii < numItems; ++ii)
					{
						CollectionPropertyDescriptor colPropDesc = new CollectionPropertyDescriptor(ii, m_obj, theProp);
						m_properties.Add(colPropDesc);
					}
				}
			}
		}

		public override bool collectValues()
		{
			bool gotValues = true;
			m_propValues.Clear();

			IEnumerator enumObj = null;
			if (m_obj != null)
			{
				IEnumerable objCollection = m_obj as IEnumerable;
				enumObj = objCollection.GetEnumerator();
			}

			if (enumObj == null)
			{
				return true;
			}

			// Relies on collectPropertyDescriptors having filled m_properties. The enumerator
			// advances once per listed descriptor, so the i-th descriptor gets the i-th item, and
			// descriptors beyond the current item count get null.
			foreach (IPropertyDescriptor theProp in m_properties)
			{
				if (!ComparablePropertiesOnly || theProp.UsedInCompare)
				{
					object subobject = null;
					// An exception while reading an item is swallowed, and the descriptor is
					// stored with a null value.
					try
					{
						if (enumObj.MoveNext())
						{
							subobject = enumObj.Current;
							if (isValueComplex(subobject))
							{
								subobject = getSubproperties(subobject, theProp.DisplayName);
							}
						}
					}
					catch
					{
						// do nothing 
					}

					m_propValues.Add(theProp, subobject);
				}
			}
			return gotValues;
		}

		public override bool isObjectNull()
		{
			return m_obj == null;
		}

		protected override object getTargetObject()
		{
			return m_obj;
		}

		protected override void setTargetObject(object obj)
		{
			// A non-null object that is not enumerable is ignored and the current target stays in
			// place.
			if (obj != null && CollectionPropertyDescriptor.getEnumerable(obj) == null)
			{
				return;
			}
			if (m_obj != obj)
			{
				m_types = null;
				m_properties = null;
				m_propValues.Clear();
			}
			m_obj = obj;
		}

		protected virtual PropertyDescriptor locatePropertyDescriptor()
		{
			PropertyDescriptor retProperty = null;

			ClassDescriptor classInfo = null;
			// Tries CommonType and its base types until one has a class descriptor, then the type
			// of the parent's target object, then IEnumerator.
			for (Type typeIter=CommonType; typeIter != null; typeIter=typeIter.BaseType)
			{
				classInfo = PropertyUtilities.loadClassDescriptor(typeIter);
				if (classInfo != null)
				{
					break;
				}
			}

			if (classInfo == null && m_obj != null && Parent != null)
			{
				object obj = Parent.TargetObject;
				if (obj != null)
				{
					classInfo = PropertyUtilities.loadClassDescriptor(obj.GetType());
				}
			}

			if (classInfo == null)
			{
				classInfo = PropertyUtilities.loadClassDescriptor(typeof(IEnumerator));
			}

			if (classInfo != null)
			{
				ClassDescriptors.Add(classInfo);
				int nIndex = classInfo.findLocalizableMember(Name);
				if (nIndex < 0)
				{
					// this species we've not figured out which property to use; so, just use Current
					nIndex = classInfo.findLocalizableMember("Current");
				}
				if (nIndex >= 0)
				{
					retProperty = classInfo.LocalizableProperties[nIndex] as PropertyDescriptor;
					if (retProperty.CompareType == CompareType.InternalUseOnly)
					{
						// don't want to lose the internal use marker
						// we'll filter it out later
						retProperty.CompareType = CompareType.Include;
					}
				}
			}

			// The fallback name carries a {0} slot that formatWithIndex fills with the item
			// number.
			if (retProperty == null)
			{
				retProperty = new PropertyDescriptor();
				retProperty.Name = "*Item {0}";
				retProperty.LocalName = new LocalizableString(retProperty.Name);
			}
			return retProperty;
		}

		internal static CollectionObjectProperties createProperties(object subObject, string strName, PropertiesBase parent)
		{
			// A string also passes this test, since it is IEnumerable.
			if ((subObject != null) && (subObject is IEnumerable))
			{
				CollectionObjectProperties newProps = new CollectionObjectProperties(subObject, parent);
				newProps.Name = (strName == null) ? string.Empty : strName;
				newProps.collectProperties();
				return newProps;
			}
			return null;
		}
	}
}
