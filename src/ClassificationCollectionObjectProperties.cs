/*
 * Object properties for a classification collection, differing from generic collection handling
 * only in which descriptor describes the items. When the owning object's type derives from
 * DictionaryRecord, the items are described by the common class descriptor's CurrentStyle member,
 * or by its CurrentDefinition member for mask and multi-view block definitions.
 */
using Autodesk.Aec.DatabaseServices;
using System;

namespace Autodesk.Aec.PropertyManagement
{
	public class ClassificationCollectionObjectProperties : CollectionObjectProperties
	{
		public ClassificationCollectionObjectProperties()
		{
		}

		public ClassificationCollectionObjectProperties(object obj)
			: base(obj)
		{
		}

		public ClassificationCollectionObjectProperties(object obj, IObjectProperties parent)
			: base(obj, parent)
		{
		}

		protected override PropertyDescriptor locatePropertyDescriptor()
		{
			PropertyDescriptor retProp = base.locatePropertyDescriptor();
			if (this.TargetObject == null || Parent == null)
			{
				return retProp;
			}
			Type parentType = Parent.ClassType;
			if (parentType == null || !parentType.IsSubclassOf(typeof(DictionaryRecord)))
			{
				return retProp;
			}
			// check derived classes for DictionaryRecord
			string propname = "CurrentStyle";
			// For example, a parent type assignable to MultiViewBlockDefinition switches the
			// lookup to CurrentDefinition.
			if (isDefinition(parentType))
			{
				propname = "CurrentDefinition";
			}
			// If the common descriptor lacks the member, the descriptor found by the base class is
			// kept.
			int nIndex = CommonClassDescriptor.findLocalizableMember(propname);
			if (nIndex >= 0)
			{
				retProp = CommonClassDescriptor.LocalizableProperties[nIndex] as PropertyDescriptor;
			}

			return retProp;
		}

		private bool isDefinition(Type type)
		{
			return typeof(MaskBlockDefinition).IsAssignableFrom(type) || typeof(MultiViewBlockDefinition).IsAssignableFrom(type);
		}

		internal static CollectionObjectProperties createProperties(object subObject, string strName, PropertiesBase parent)
		{
			// Only ClassificationCollection targets get this wrapper; any other object, and null,
			// yields null.
			if ((subObject != null) && (subObject is ClassificationCollection))
			{
				ClassificationCollectionObjectProperties newProps = new ClassificationCollectionObjectProperties(subObject, parent);
				newProps.Name = (strName == null) ? string.Empty : strName;
				newProps.collectProperties();
				return newProps;
			}
			return null;
		}

	}
}
