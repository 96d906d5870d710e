/*
 * Describes one reflected member for XML storage. The MemberInfo constructor runs initialize,
 * which fills in values only for properties. It records the property's full type name, and it may
 * add one expected object type for ObjectId-style returns. It then chooses a UI editor name and a
 * unit from the property type and, for doubles, from the member name. The public properties are
 * the XML-serialized form. The member itself is held in a protected field with no property, so it
 * is not written out.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// This class contains information about all of the accessible and read / writable methods for the specified class.  
    /// A method descriptor defines the return type, access permissions, and built-in type (UI converter) for the specified member.
    /// </summary>
    public class MethodDescriptor
    {
        /// <summary>
        /// Set only by the MemberInfo constructor. After the parameterless constructor or XML
        /// deserialization it is null, so the initialize methods must not run on such an instance.
        /// </summary>
        protected MemberInfo m_memberInfo;
        protected BuiltinType m_unitType;
        protected bool m_isStatic;
        /// <summary>
        /// Stays empty for members that are not properties. initializeExplicitReturnTypes then
        /// matches no case and adds nothing.
        /// </summary>
        protected string m_returnType = string.Empty;
        protected ArrayList m_explicitReturnTypes = new ArrayList();
        /// <summary>
        /// Kept as the Unspecified name whenever initializeUnitAndEditor matches no type, for
        /// example float, decimal or a class type.
        /// </summary>
        protected string m_editorType = UserInterfaceEditorType.Unspecified.ToString();

        /// <summary>
        /// This class contains information about all of the accessible and read / writable methods for the specified class.  
        /// A method descriptor defines the return type, access permissions, and built-in type (UI converter) for the specified member.
        /// </summary>
        public MethodDescriptor()
        {
        }

        /// <summary>
        /// This class contains information about all of the accessible and read / writable methods for the specified class.  
        /// A method descriptor defines the return type, access permissions, and built-in type (UI converter) for the specified member.
        /// </summary>
        public MethodDescriptor(MemberInfo mi)
        {
            m_memberInfo = mi;
            // Copies the member first, because each initialize step reads m_memberInfo.
            initialize();
        }

        [XmlAttribute]
        public bool IsStatic
        {
            get
            {
                return m_isStatic;
            }
            set
            {
                m_isStatic = value;
            }
        }

        public string ReturnType
        {
            get
            {
                return m_returnType;
            }
            set
            {
                m_returnType = value;
            }
        }
        /// <summary>
        /// Serialized as a list of string elements. The shown code adds at most one entry per
        /// constructed descriptor.
        /// </summary>
        [XmlArrayItem(typeof(string))]
        public ArrayList ExplicitReturnTypes
        {
            get
            {
                return m_explicitReturnTypes;
            }
            set
            {
                m_explicitReturnTypes = value;
            }
        }
        public BuiltinType UnitType
        {
            get
            {
                return m_unitType;
            }
            set
            {
                m_unitType = value;
            }
        }
        public string EditorType
        {
            get
            {
                return m_editorType;
            }
            set
            {
                m_editorType = value;
            }
        }
        /// <summary>
        /// Only Property members reach initialize(PropertyInfo). The later steps must run after it,
        /// because initializeExplicitReturnTypes reads the m_returnType it sets.
        /// </summary>
        protected void initialize()
        {
            MemberTypes mt = m_memberInfo.MemberType;
            switch (mt)
            {
                case MemberTypes.Property:
                    PropertyInfo pi = m_memberInfo as PropertyInfo;
                    initialize(pi);
                    break;
                default:
                    break;
            }
            initializeExplicitReturnTypes();
            initializeUnitAndEditor();
        }
        protected void initialize(PropertyInfo pi)
        {
            IsStatic = false;
            // Stores the full name, for example "System.Double". The "System" prefix test in
            // initializeExplicitReturnTypes depends on this.
            m_returnType = pi.PropertyType.FullName;
        }
        protected void initializeUnitAndEditor()
        {
            PropertyInfo pi = (m_memberInfo as PropertyInfo);
            if (pi == null)
                return;

            // The first matching branch wins, so a bool or enum property never gets a unit type.
            // m_unitType keeps its default value unless a double branch below sets it.
            if (pi.PropertyType == typeof(bool) ||
                pi.PropertyType == typeof(Boolean))
                m_editorType = UserInterfaceEditorType.Boolean.ToString();
            else if (ClassValidator.isEnumeration(pi.PropertyType))
                m_editorType = UserInterfaceEditorType.ComboList.ToString();
            else if (pi.PropertyType == typeof(int) ||
                pi.PropertyType == typeof(long) ||
                pi.PropertyType == typeof(short) ||
                pi.PropertyType == typeof(Int32) ||
                pi.PropertyType == typeof(Int64))
                m_editorType = UserInterfaceEditorType.Integer.ToString();
            else if (pi.PropertyType == typeof(uint) ||
                pi.PropertyType == typeof(ulong) ||
                pi.PropertyType == typeof(ushort) ||
                pi.PropertyType == typeof(UInt32) ||
                pi.PropertyType == typeof(UInt64))
                m_editorType = UserInterfaceEditorType.UnsignedInteger.ToString();
            else if (pi.PropertyType == typeof(string))
                m_editorType = UserInterfaceEditorType.String.ToString();
            else if (pi.PropertyType == typeof(double))
            {
                // The name tests use ordinal, case-sensitive substring matches, checked in this
                // order. For example, a double named "RotationOffset" matches "Rotation" and
                // becomes Angle, even though "Offset" is in the length list. A double whose name
                // matches nothing keeps the Unspecified editor.
                if (m_memberInfo.Name.Contains("Area"))
                {
                    m_unitType = BuiltinType.Area;
                    m_editorType = BuiltinType.Area.ToString();
                }
                else if (m_memberInfo.Name.Contains("Volume"))
                {
                    m_unitType = BuiltinType.Volume;
                    m_editorType = BuiltinType.Volume.ToString();
                }
                else if (m_memberInfo.Name.Contains("Angle") ||
                    m_memberInfo.Name.Contains("Angular") ||
                    m_memberInfo.Name.Contains("Rotation"))
                {
                    m_unitType = BuiltinType.Angle;
                    m_editorType = BuiltinType.Angle.ToString();
                }
                else if (
                    m_memberInfo.Name.Contains("Length") ||
                    m_memberInfo.Name.Contains("Height") ||
                    m_memberInfo.Name.Contains("Depth") ||
                    m_memberInfo.Name.Contains("Diameter") ||
                    m_memberInfo.Name.Contains("Distance") ||
                    m_memberInfo.Name.Contains("Offset") ||
                    m_memberInfo.Name.Contains("Offset") ||
                    m_memberInfo.Name.Contains("Perimeter") ||
                    m_memberInfo.Name.Contains("Radius") ||
                    m_memberInfo.Name.Contains("Rise") ||
                    m_memberInfo.Name.Contains("Run") ||
                    m_memberInfo.Name.Contains("Width"))
                {
                    m_unitType = BuiltinType.Length;
                    m_editorType = BuiltinType.Length.ToString();
                }
            }
        }
        protected void initializeExplicitReturnTypes()
        {
            // The ordinal prefix test skips every framework type name, such as "System.Int32", so
            // only non-System return types can gain an explicit type.
            if (m_returnType.StartsWith("System", StringComparison.Ordinal))
                return;

            string type = string.Empty;
            if (m_returnType == "Autodesk.AutoCAD.DatabaseServices.ObjectId")
            {
                // ReflectedType is the type the member was obtained from. For a property reflected
                // from Autodesk.Aec.DatabaseServices.Wall, this yields
                // "Autodesk.Aec.DatabaseServices.WallStyle".
                if (m_memberInfo.Name == "StyleId")
                    type = string.Format("{0}{1}", m_memberInfo.ReflectedType.FullName, "Style");
                else if (m_memberInfo.Name == "AnchorId")
                    type = "Autodesk.Aec.DatabaseServices.Anchor";
                else
                    type = "Insert full name of desired type";
            }
            else if (m_returnType == "Autodesk.AutoCAD.DatabaseServices.ObjectIdCollection")
            {
                // ObjectIdCollection returns, like other ObjectId names, get the literal prompt
                // string instead of a derived type name.
                type = "Insert full name of desired type";
            }
            // Return types other than the two ObjectId names leave type empty, so nothing is added
            // for them.
            if (type != null && type != string.Empty)
                m_explicitReturnTypes.Add(type);
        }
    }
}
