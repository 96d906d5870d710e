/*
 * Describes one readable member for display and comparison, adding a localized name and
 * description, compare rules and type details to the name-based proxy it extends. Name and Method
 * are the same value, so the equality and hashing inherited from the proxy work by name. The
 * XmlIgnore type properties forward to the MethodDescriptor and so need InternalMethodInformation
 * to be non-null.
 */
using System.Collections;
using System.Reflection;
using System.Xml.Serialization;

namespace Autodesk.Aec.PropertyManagement
{
    public class PropertyDescriptor : PropertyProxy, IPropertyDescriptor
    {
        #region Constructors
        public PropertyDescriptor()
        {
        }
        /// <summary>
        /// The localized name is computed from the method name here. An empty result is filled in
        /// later by DisplayName.
        /// </summary>
        public PropertyDescriptor(MemberInfo mi)
            : base(mi)
        {
            m_localName.LocalText = LocalizableString.localizeName(Method);
        }
        #endregion

        #region Accessors/Mutators
        public MethodDescriptor InternalMethodInformation
        {
            get { return m_internalInfo; }
            set { m_internalInfo = value; }
        }
        [XmlIgnore]
        public string Name
        {
            get { return Method; }
            set { Method = value; }
        }
        [XmlIgnore]
        public string DisplayName
        {
            // An empty localized name is replaced by the method name with a leading asterisk, so
            // Method "Width" gives "*Width". The value is stored, so later reads return it
            // directly.
            get
            {
                if (m_localName.LocalText.Length == 0)
                    m_localName.LocalText = "*" + Method;
                return m_localName.LocalText;
            }
            set { }
        }
        [XmlIgnore]
        public string Description
        {
            // An empty description falls back to the display name with another asterisk, so
            // "Width" without localized text yields "**Width". This getter also fills the display
            // name if it is still empty.
            get
            {
                if (m_localDescription.LocalText.Length == 0)
                    m_localDescription.LocalText = "*" + DisplayName;
                return m_localDescription.LocalText;
            }
            set { m_localDescription.LocalText = value; }
        }
        /// <summary>
        /// Forwarded to the method descriptor created from the member info, or to the empty one a
        /// default-constructed proxy holds.
        /// </summary>
        [XmlIgnore]
        public string ReturnType
        {
            get { return InternalMethodInformation.ReturnType; }
            set { InternalMethodInformation.ReturnType = value; }
        }

        [XmlIgnore]
        public ArrayList ExplicitReturnTypes
        {
            get { return InternalMethodInformation.ExplicitReturnTypes; }
            set { InternalMethodInformation.ExplicitReturnTypes = value; }
        }

        [XmlIgnore]
        public BuiltinType UnitType
        {
            get { return InternalMethodInformation.UnitType; }
            set { InternalMethodInformation.UnitType = value; }
        }

        [XmlIgnore]
        public string EditorType
        {
            get { return InternalMethodInformation.EditorType; }
            set { InternalMethodInformation.EditorType = value; }
        }
        public CompareType CompareType
        {
            get { return ProxyCompareType; }
            set { ProxyCompareType = value; }
        }
        [XmlIgnore]
        public bool UsedInCompare
        {
            get { return PropertyUtilities.usedInCompare(this.CompareType); }
        }
        public LocalizableString LocalName
        {
            get { return m_localName; }
            set { m_localName = value; }
        }
        public LocalizableString LocalDescription
        {
            get { return m_localDescription; }
            set { m_localDescription = value; }
        }
        #endregion
        #region Misc methods
        /// <summary>
        /// Only property members are tested. A descriptor built with the default constructor, or
        /// from a member that is not a property, reports false.
        /// </summary>
        public bool isBoolean()
        {
            bool retVal = false;
            PropertyInfo pi = m_memberInfo as PropertyInfo;
            if (pi != null)
            {
                retVal = PropertyUtilities.isBoolean(pi.PropertyType);
            }
            return retVal;
        }
        #endregion

        #region Data
        /// <summary>
        /// A new descriptor starts with this localization key, which the member-info constructor
        /// overwrites with the localized method name.
        /// </summary>
        LocalizableString m_localName = new LocalizableString("localized_property_name");
        LocalizableString m_localDescription = new LocalizableString(string.Empty);
        #endregion
    }
}
