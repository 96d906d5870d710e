/*
 * Identifies a member by name and declaring type so it can be written as XML attributes and
 * resolved later, and reads the member's value from any object through reflection. Equality and
 * the hash code use only the member name, so proxies from different declaring types with the same
 * name count as equal. The descriptor lists and value tables built on top of this depend on that
 * rule for de-duplication and lookup.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Reflection;

namespace Autodesk.Aec.PropertyManagement
{
    public class PropertyProxy
    {
        public PropertyProxy()
        {
        }
        /// <summary>
        /// mi.DeclaringType must be non-null. initialize then builds the method descriptor and, for
        /// properties, sets the compare type.
        /// </summary>
        public PropertyProxy(MemberInfo mi)
        {
            m_memberInfo = mi;
            m_method = mi.Name;
            m_declaringType = mi.DeclaringType.FullName;

            initialize();
        }

        #region Accessors/Mutators
        [XmlAttribute]
        public string Method
        {
            get { return m_method; }
            set { m_method = value; }
        }
        [XmlAttribute]
        public string DeclaringType
        {
            get { return m_declaringType; }
            set { m_declaringType = value; }
        }

        /// <summary>
        /// Resolves the name on obj's runtime type, so any object with a readable property of that
        /// name works. If no such property exists, InvokeMember throws MissingMethodException, and
        /// a null obj yields null.
        /// </summary>
        public virtual Object getValue(Object obj)
        {
            if (obj == null)
                return null;
            return obj.GetType().InvokeMember(Method, BindingFlags.GetProperty, null, obj, null);
        }
        [XmlIgnore]
        public CompareType ProxyCompareType
        {
            get
            {
                return m_compareType;
            }
            set { m_compareType = value; }
        }
        #endregion 
        #region Misc methods

        /// <summary>
        /// Compares only Method, so a descriptor and a proxy of the same name are equal across
        /// subclasses.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other is PropertyProxy)
            {
                PropertyProxy proxy = other as PropertyProxy;
                return proxy.Method == Method;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return this.Method.GetHashCode();
        }
        /// <summary>
        /// Accepts only properties that can be read. Fields, methods and write-only properties are
        /// rejected.
        /// </summary>
        public static bool IsValid(MemberInfo mi)
        {
            MemberTypes mtDefault = mi.MemberType;
            if (mtDefault == MemberTypes.Property)
            {
                PropertyInfo pi = mi as PropertyInfo;
                if (pi.CanRead)
                    return true;
            }
            return false;
        }
        protected void initialize()
        {
            m_internalInfo = new MethodDescriptor(m_memberInfo);

            MemberTypes mtDefault = m_memberInfo.MemberType;
            if (mtDefault == MemberTypes.Property)
            {
                PropertyInfo pi = m_memberInfo as PropertyInfo;
                initialize(pi);
            }
        }
        /// <summary>
        /// Properties are marked as instance members and included in comparison.
        /// </summary>
        protected void initialize(PropertyInfo pi)
        {
           m_internalInfo.IsStatic = false;
           ProxyCompareType = CompareType.Include;
        }
        #endregion
        #region Member attributes
        protected MemberInfo m_memberInfo;
        string m_method;
        string m_declaringType;
        protected MethodDescriptor m_internalInfo = new MethodDescriptor();
        CompareType m_compareType = CompareType.Include;
        ArrayList m_listOutParams = new ArrayList();
        #endregion
    }
}
