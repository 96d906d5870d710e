/*
 * Describes one item of a collection by its position. The name is the zero-based index as text,
 * while the display name and description carry the one-based item number and fall back to a name
 * built from the collection's type. Return, unit and editor information comes from the
 * MethodDescriptor taken from the shared item descriptor, and getValue reads the item at the index
 * from a list or by enumerating.
 */
using System;
using System.Collections;
using System.Xml.Serialization;


namespace Autodesk.Aec.PropertyManagement
{
	public class CollectionPropertyDescriptor : PropertyProxy, IPropertyDescriptor
	{
		public CollectionPropertyDescriptor()
		{
		}

		public CollectionPropertyDescriptor(int index, object parentCollection, string nameFormat, string descFormat)
		{
			m_index = index;
			m_parentCollection = parentCollection;
			DisplayName = nameFormat;
			Description = descFormat;
		}

		public CollectionPropertyDescriptor(int index, object parentCollection, PropertyDescriptor propDesc)
		{
			m_index = index;
			m_parentCollection = parentCollection;
			DisplayName = propDesc.DisplayName;
			Description = propDesc.Description;

			this.InternalMethodInformation = propDesc.InternalMethodInformation;
		}

		/// <summary>
		/// The setter ignores its value, so the name always follows the index.
		/// </summary>
		public new string Name
		{
			get
			{
				return Convert.ToString(m_index);
			}
			set
			{
				// do nothing
			}
		}

		public new string DisplayName
		{
			get
			{
				// A descriptor created with the parameterless constructor has no name, index or
				// collection yet; only the indexed constructors set the name through the setter.
				if (string.IsNullOrEmpty(m_localName))
				{
					// For example, index 2 in a List<string> gives "*List`1 3".
					m_localName = string.Format("*{0} {1}", m_parentCollection?.GetType().Name, (m_index + 1));
				}
				return m_localName;
			}
			set
			{
				formatWithIndex(value, ref m_localName);
			}
		}

		public new string Description
		{
			get
			{
				if (string.IsNullOrEmpty(m_localDescription))
				{
					m_localDescription = "*" + DisplayName; 
				}
				return m_localDescription;
			}
			set
			{
				formatWithIndex(value, ref m_localDescription);
			}
		}

		/// <summary>
		/// These members read InternalMethodInformation, which only the constructor taking a
		/// PropertyDescriptor sets.
		/// </summary>
		public string ReturnType
		{
			get
			{
				return this.InternalMethodInformation.ReturnType;
			}
			set
			{
				this.InternalMethodInformation.ReturnType = value;
			}
		}

		[XmlArrayItem(typeof(string))]
		public ArrayList ExplicitReturnTypes
		{
			get
			{
				return this.InternalMethodInformation.ExplicitReturnTypes;
			}
			set
			{
				this.InternalMethodInformation.ExplicitReturnTypes = value;
			}
		}

		public BuiltinType UnitType
		{
			get
			{
				return this.InternalMethodInformation.UnitType;
			}
			set
			{
				this.InternalMethodInformation.UnitType = value;
			}
		}

		public string EditorType
		{
			get
			{
				return this.InternalMethodInformation.EditorType;
			}
			set
			{
				this.InternalMethodInformation.EditorType = value;
			}
		}

		public CompareType CompareType
		{
			get
			{
				return this.ProxyCompareType;
			}
			set
			{
				this.ProxyCompareType = value;
			}		
		}
		[XmlIgnore]
		public bool UsedInCompare
		{
			get
			{
				return PropertyUtilities.usedInCompare(this.CompareType);
			}
		}
		public override object getValue(object obj)
		{
			// The default index of -1 returns nothing.
			if (obj != null && m_index >= 0)
			{
				// Lists are indexed directly, with an out-of-range index giving null; other
				// enumerables are walked up to the index, e.g. index 2 needs three MoveNext calls.
				if (obj is IList)
				{
					IList list = obj as IList;
					if (m_index < list.Count)
					{
						return list[m_index];
					}
				}
				else if (obj is IEnumerable)
				{
					IEnumerable enumObj = obj as IEnumerable;
					IEnumerator enumIter = enumObj.GetEnumerator();
					using IDisposable disposableIter = enumIter as IDisposable;
					int nIndex = 0;
					bool gotObj = false;
					while (enumIter.MoveNext())
					{
						if (nIndex == m_index)
						{
							gotObj = true;
							break;
						}
						++nIndex;
					}
					if (gotObj)
					{
						return enumIter.Current;
					}
				}
			}
			return null;
		}

		public override bool Equals(object other)
		{
			// Any IPropertyDescriptor with the same Name matches, so descriptors at the same index
			// are equal even for different collections.
			if (other is IPropertyDescriptor)
			{
				IPropertyDescriptor propDesc = other as IPropertyDescriptor;
				return propDesc.Name == this.Name;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public MethodDescriptor InternalMethodInformation
		{
			get
			{
				return m_internalInfo;
			}
			set
			{
				m_internalInfo = value;
			}
		}

		public bool isBoolean()
		{
			return PropertyUtilities.isBoolean(InternalMethodInformation.ReturnType);
		}

		public static IEnumerable getEnumerable(object obj)
		{
			// Null passes through as null, which lets setTargetObject accept null as a target.
			if (obj == null || obj is IEnumerable)
			{
				return obj as IEnumerable;
			}
			return null;
		}


		protected void formatWithIndex(string format, ref string result)
		{
			// this allows us to use the {0} argument to specify insert the index or do it ourselves if the argument is excluded
			// it even supports multiple instances of {0}
			int itemCount = Autodesk.Aec.PropertyManagement.LocalizableString.getCompositeItemCount(format);
			// With no slot, "Layer" at index 2 gives "Layer 3", or "3 Layer" in a right-to-left
			// culture; with one, "*Item {0}" at index 0 gives "*Item 1"; any other count ignores
			// the format and gives "*TypeName n", reversed for right-to-left.
			switch (itemCount)
			{
			case 0:
				{
					string rtlFormat = isCultureRightToLeft() ? ("{0} " + format) : format + " {0}";
					result = string.Format(rtlFormat, m_index + 1);
				}
				break;
			case 1:
				result = string.Format(format, m_index + 1);
				break;
			default:
				{
					string rtlFormat = isCultureRightToLeft() ? ("{1} {0}*") : ("*{0} {1}");
					result = string.Format(rtlFormat, m_parentCollection.GetType().Name, m_index + 1);
				}
				break;
			}
		}

		private bool isCultureRightToLeft()
		{
			// Computed once from the product LCID and kept in static fields shared by all
			// descriptors.
			if (!m_bIsCultureRightToLeftInitialized)
			{
				System.Globalization.CultureInfo productLocale = new System.Globalization.CultureInfo(Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.ProductLcid, true);
				m_bIsCultureRightToLeft = productLocale.TextInfo.IsRightToLeft;
				m_bIsCultureRightToLeftInitialized = true;
			}
			return m_bIsCultureRightToLeft;
		}

		private int m_index = -1;
		private object m_parentCollection = null;
		private string m_localName = null;
		private string m_localDescription = null;

		// to save cycle
		private static bool m_bIsCultureRightToLeftInitialized = false; 
		private static bool m_bIsCultureRightToLeft;    
	}
}
