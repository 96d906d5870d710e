using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using AecObjectId = Autodesk.Aec.DatabaseServices.ObjectId;

namespace Autodesk.Aec.PropertyManagement
{
    /// <summary>
    /// Helpers shared by the commands, the descriptors and the providers.
    /// </summary>
    public class PropertyUtilities
    {
        private PropertyUtilities()
        {
        }

        #region Environment and storage

        /// <summary>
        /// Whether the class validator, which every descriptor and comparison reads, loads from the
        /// add-in's Properties folder.
        /// </summary>
        public static bool isEnvironmentInitialized()
        {
            try
            {
                ClassValidator validator = null;
                ClassValidator.initialize(ref validator);
                return validator != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The file names of the provider assemblies to load, one a line in PropertyProviders.txt
        /// beside the add-in; none when that file is absent.
        /// </summary>
        public static StringCollection getPropertyProviders()
        {
            StringCollection providers = new StringCollection();
            string settings = Path.Combine(getAddInFolder(), "PropertyProviders.txt");
            if (File.Exists(settings))
            {
                foreach (string line in File.ReadAllLines(settings))
                {
                    if (line.Trim().Length > 0)
                        providers.Add(line.Trim());
                }
            }
            return providers;
        }

        /// <summary>
        /// The stored descriptor of a type: Properties/Namespace.Name.xml beside the add-in.
        /// </summary>
        public static string getStorageName(Type type)
        {
            string filename = string.Format(@"{0}.{1}.xml", type.Namespace, type.Name);
            return Path.Combine(getAddInFolder(), "Properties", filename);
        }

        /// <summary>
        /// The cached or stored class descriptor of a type; null for a type that has none, which is
        /// then marked so that it is not looked for again.
        /// </summary>
        public static ClassDescriptor loadClassDescriptor(Type type)
        {
            ClassDescriptor desc;
            if (CacheManager.find(type, out desc))
                return desc;
            if (!File.Exists(getStorageName(type)))
            {
                CacheManager.insert(type, CacheManager.CacheType.Class);
                return null;
            }
            desc = ClassDescriptor.read(type);
            CacheManager.insert(type, desc);
            return desc;
        }

        /// <summary>
        /// The same as loadClassDescriptor, for an enumeration.
        /// </summary>
        public static EnumerationDescriptor loadEnumerationDescriptor(Type type)
        {
            EnumerationDescriptor desc;
            if (CacheManager.find(type, out desc))
                return desc;
            if (!File.Exists(getStorageName(type)))
            {
                CacheManager.insert(type, CacheManager.CacheType.Enumeration);
                return null;
            }
            desc = EnumerationDescriptor.read(type);
            CacheManager.insert(type, desc);
            return desc;
        }

        private static string getAddInFolder()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        #endregion

        #region Types and values

        /// <summary>
        /// A framework type of the System namespace itself; collections below it are compared item by
        /// item. Null counts too, so that a walk up a class chain ends.
        /// </summary>
        public static bool isSystemType(Type type)
        {
            if (type == null)
                return true;
            string ns = type.Namespace;
            return ns == "System";
        }

        /// <summary>
        /// Complex means non-null and neither an enum nor a system type.
        /// </summary>
        public static bool isValueComplex(object value)
        {
            return SimpleObjectProperties.isValueComplex(value);
        }

        public static bool isBoolean(Type type)
        {
            return type == typeof(bool);
        }

        public static bool isBoolean(string typeName)
        {
            return typeName == typeof(bool).FullName;
        }

        public static bool usedInCompare(CompareType compareType)
        {
            return compareType == CompareType.Include || compareType == CompareType.Include_NoProperties;
        }

        /// <summary>
        /// Reads a property; false, with null, when the read throws.
        /// </summary>
        public static bool getValue(object obj, IPropertyDescriptor propDesc, out object value)
        {
            try
            {
                value = propDesc.getValue(obj);
                return true;
            }
            catch
            {
                value = null;
                return false;
            }
        }

        public static bool valuesAreEqual(object value1, object value2, IPropertyDescriptor propDesc)
        {
            return object.Equals(value1, value2);
        }

        /// <summary>
        /// A provider that throws while comparing counts as not equivalent.
        /// </summary>
        public static bool exceptionlessArePropertiesEquivalent(IPropertyProvider provider)
        {
            try
            {
                return provider.arePropertiesEquivalent();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An enum value becomes its text through its enumeration descriptor; anything else stays.
        /// </summary>
        public static object getConvertedValue(object value)
        {
            if (value == null || !value.GetType().IsEnum)
                return value;
            EnumerationDescriptor enumDesc = loadEnumerationDescriptor(value.GetType());
            if (enumDesc != null)
                return enumDesc.ToString(value);
            return value.ToString();
        }

        #endregion

        #region Compare state of Include_NoProperties properties

        /// <summary>
        /// What one side holds: no object at all, an object without the value, or the value.
        /// </summary>
        public static string getCompareStateAsString(bool rootExists, bool valueExists)
        {
            if (!rootExists)
                return "Missing";
            return valueExists ? "Present" : "None";
        }

        /// <summary>
        /// Replaces both values by their compare state: Same or Different where both objects
        /// exist, else what each side holds. A nested provider on side one holds both sides' values.
        /// </summary>
        public static void handleCompareState(bool exists1, bool exists2, bool equivalent, ref object value1, ref object value2)
        {
            if (exists1 && exists2)
            {
                value1 = value2 = equivalent ? "Same" : "Different";
                return;
            }
            value2 = getCompareStateAsString(exists2, value2 != null || value1 is IPropertyProvider);
            value1 = getCompareStateAsString(exists1, value1 != null);
        }

        #endregion

        #region Localization

        /// <summary>
        /// The localized text of an internal name. No localized names ship with the add-in, so a
        /// name is shown marked as unlocalized, "*" + name, or left empty.
        /// </summary>
        public static string localizeName(string name, bool markUnlocalized)
        {
            return markUnlocalized ? "*" + name : string.Empty;
        }

        public static string localizeDescription(string name, bool isBoolean, bool markUnlocalized)
        {
            return localizeName(name, markUnlocalized);
        }

        public static string localizeDescription(string name, Type type, bool isBoolean, bool markUnlocalized)
        {
            return localizeName(name, markUnlocalized);
        }

        /// <summary>
        /// The abbreviation of the product language, such as ENU.
        /// </summary>
        public static string getLangAbbrev()
        {
            int lcid = Autodesk.AutoCAD.Runtime.SystemObjects.DynamicLinker.ProductLcid;
            return new CultureInfo(lcid).ThreeLetterWindowsLanguageName;
        }

        #endregion

        #region Objects and ids

        public static void disposeOfObject(object obj)
        {
            IDisposable disposable = obj as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        public static void checkNullArgument(object argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name);
        }

        /// <summary>
        /// Null, or a null database id of either kind.
        /// </summary>
        public static bool isObjectNull(object obj)
        {
            return obj == null || ((isObjectId(obj) || isAecObjectId(obj)) && getObjectId(obj).IsNull);
        }

        public static bool isObjectId(object obj)
        {
            return obj is ObjectId;
        }

        public static bool isAecObjectId(object obj)
        {
            return obj is AecObjectId;
        }

        public static AecObjectId asAecObjectId(ObjectId id)
        {
            return new AecObjectId(id);
        }

        /// <summary>
        /// The database id of a target that is an id of either kind, else the null id.
        /// </summary>
        public static ObjectId getObjectId(object obj)
        {
            if (isObjectId(obj))
                return (ObjectId)obj;
            if (isAecObjectId(obj))
                return ((AecObjectId)obj).Id;
            return ObjectId.Null;
        }

        #endregion

        #region Transactions: an absent side gives null, and each step then does nothing

        public static TransactionManager getTransactionManager(ObjectId id)
        {
            return id.IsNull ? null : id.Database.TransactionManager;
        }

        public static Transaction startTransaction(TransactionManager transMgr)
        {
            return transMgr == null ? null : transMgr.StartTransaction();
        }

        public static DBObject getObject(AecObjectId id, TransactionManager transMgr)
        {
            return getObject(id.Id, transMgr);
        }

        public static DBObject getObject(ObjectId id, TransactionManager transMgr)
        {
            if (transMgr == null || id.IsNull)
                return null;
            return transMgr.GetObject(id, OpenMode.ForRead);
        }

        public static void commit(Transaction trans)
        {
            if (trans != null)
                trans.Commit();
        }

        public static void abort(Transaction trans)
        {
            if (trans != null)
                trans.Abort();
        }

        public static void dispose(Transaction trans)
        {
            if (trans != null)
                trans.Dispose();
        }

        #endregion
    }
}
