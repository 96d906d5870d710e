/*
 * Holds a display string that is either set directly or read lazily from the string table of a
 * native resource library. The resource constructors and the ResourceDllName and ResourceId
 * setters record a library name and id and arm a load flag. The first LocalText read then resolves
 * the library name, which may mean filling a placeholder pattern and caching the result. It loads
 * the string through Win32 calls and clears the flag, so the work is done once. Setting LocalText
 * drops the resource link, and equality and hashing go by the resolved text.
 */
namespace Autodesk.Aec.PropertyManagement
{
    using System;
	using System.Collections;
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;
	using System.Text.RegularExpressions;

    ///<summary>
    /// Provides access to locally defined resource strings.
    ///</summary>
    /// <remarks>
    /// This class exist to provide access to a locally defined resource
    /// string as defined by a resource dll.  A class must be defined which
    /// exposes the localized properties -- this is because we cannot define
    /// public abstract members in a class.  This means that we cannot define
    /// pass-through properties that are all derived form abstract methods.
    /// </remarks>
    public  class LocalizableString
    {
        /// <summary>
        /// Names a known resource library by symbol; the constructor that takes this enum maps each
        /// member to a library base name or name pattern.
        /// </summary>
        public enum CommonResourceDll
        {
            AutoCAD,
            AecBase,
            AecXBase,
            AecBaseEx,
            AecArchBase,
            AecXArchBase,
        }

        ////////////////////////////////////////////////////////////////////
        //
        // Constructors 
        //
        #region ---------- Constructors -----------

        public LocalizableString()
        {
        }

        /// <summary>
        /// No resource link is armed, so LocalText returns strText as given.
        /// </summary>
        public LocalizableString(string strText)
        {
            this.m_localName = strText;
        }

        /// <summary>
        /// Nothing is read here: the string is loaded on the first LocalText read. The name may be
        /// a pattern with placeholders {0} to {3}, which buildResourceDllName fills in.
        /// </summary>
        public LocalizableString(string resourceDllName, uint resourceId)
        {
            this.m_resourceDllName = resourceDllName;
            this.m_resourceId = resourceId;
            this.m_loadResource = true;
        }

        public LocalizableString(CommonResourceDll resourceDll, uint resourceId)
        {
            switch (resourceDll)
            {
                case CommonResourceDll.AutoCAD:
                    // The {1} token makes this name a composite, so buildResourceDllName formats
                    // it and appends ".dll" instead of using it as it stands.
                    this.m_resourceDllName = "ax{1}res";
                    break;
                case CommonResourceDll.AecBase:
                    this.m_resourceDllName = "AecBaseRes";
                    break;
                case CommonResourceDll.AecXBase:
                    this.m_resourceDllName = "AecXBaseRes";
                    break;
                case CommonResourceDll.AecBaseEx:
                    this.m_resourceDllName = "AecBaseExRes";
                    break;
				case CommonResourceDll.AecArchBase:
					this.m_resourceDllName = "AecArchBaseRes";
					break;
				case CommonResourceDll.AecXArchBase:
					this.m_resourceDllName = "AecXArchBaseRes";
					break;
				default:
					// Reached only for a value cast from an integer that matches no member of the
					// enum.
					throw new System.ArgumentException("resourceDll");
            }

            this.m_resourceId = resourceId;
            this.m_loadResource = true;
        }

        #endregion
 
        ////////////////////////////////////////////////////////////////////
        //
        // Methods
        //
        #region ---------- Methods -----------

		/// <summary>
		/// Returns the localized text pointed to by the class parameters.
		/// </summary>
        public string LocalText
        {
            // Each read runs loadResourceString first, which does work only while the load flag is
            // set, so only the first read after arming touches the library.
            get 
            {
                loadResourceString(); 
                return this.m_localName; 
            }
            set 
            { 
                // Clearing the library name, id and flag detaches the text from its resource, so
                // later reads return exactly this value instead of reloading over it.
                this.m_localName = value;
				this.m_resourceDllName = string.Empty;
				this.m_resourceId = 0;
				this.m_loadResource = false;
            }
        }

		/// <summary>
		/// Returns the resource id for the localized string.
		/// </summary>
        public uint ResourceId
        {
            get { return m_resourceId; }
            // Setting an id arms a reload only when a library name is already present; with no
            // name the id is stored and used once ResourceDllName is set.
            set 
            { 
                m_resourceId = value; 
                if (m_resourceDllName != null && m_resourceDllName.Length > 0)
                    m_loadResource = true;
            }
        }

		/// <summary>
		/// Returns the resource dll name containing the localized string.
		/// </summary>
        public string ResourceDllName
        {
            get { return m_resourceDllName; }
            set 
            { 
                // Any non-empty name re-arms the load, so a string that was already loaded is read
                // again with the current id on the next LocalText read.
                m_resourceDllName = value; 
                if (m_resourceDllName != null && m_resourceDllName.Length > 0)
                    m_loadResource = true;
            }
        }

        internal static string localizeName(string text)
        {
            return PropertyUtilities.localizeName(text, true);
        }

        internal static string localizeDescription(string text, System.Type type, bool isBoolean)
        {
            return PropertyUtilities.localizeDescription(text, type, isBoolean, true);
        }

        /// <summary>
        /// A string compares directly, another LocalizableString by its LocalText (which may load
        /// its resource first), any other object by ToString, and null never matches. Example: new
        /// LocalizableString("Wall") equals "Wall".
        /// </summary>
        public override bool Equals(object other)
        {
            string strOther = null;
            if(other is string)
            {
                strOther = other as string;
            }
            else if(other is LocalizableString)
            {
                LocalizableString ls = other as LocalizableString;
                strOther = ls.LocalText;
            }
            else if(other != null)
                strOther = other.ToString();

            if(strOther == null)
                return false;

            return strOther == this.LocalText;
        }

        /// <summary>
        /// Hashes the same resolved text that Equals compares, so instances equal by text share a
        /// hash code.
        /// </summary>
        public override int GetHashCode ()
        {
            return LocalText.GetHashCode();
        }

        #endregion
 
        ////////////////////////////////////////////////////////////////////
        //
        // Implementation
        //
        #region ---------- Implementation -----------

        protected void loadResourceString()
        {
			// The flag is cleared before any work, so a load that fails, returns early or throws
			// is not retried until the name or id is set again.
			if (!m_loadResource)
				return;
            
            m_loadResource = false;

            // Keeps LocalText from returning null after a load attempt, even when the library or
            // the string cannot be found.
            if (m_localName == null)
				m_localName = string.Empty;

            // Any exception while resolving the name or loading the string is swallowed by the
            // empty catch, leaving the prior text in place.
            try
            {
                string strResourceName = this.buildResourceDllName(m_resourceDllName);

                bool loaded = true;
                // A library already loaded is used and left loaded. A library loaded here as a
                // data file is freed once the string has been read, or failed to be read.
                IntPtr hModule = GetModuleHandle(strResourceName);
                // A zero handle means the library is not in the process, so it is mapped as a data
                // file, which only allows reading its resources; if that also fails the prior text
                // is kept.
                if (hModule == System.IntPtr.Zero) 
                {
                    loaded = false;
                    hModule = LoadLibraryEx(strResourceName, System.IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
                    if (hModule == System.IntPtr.Zero)
                    {
                        return;
                    }
                }

                uint resId = m_resourceId;
                StringBuilder resBuffer = new StringBuilder(255);

                // LoadString returns the number of characters copied, or 0 when the id is not in
                // the table; on 0 the prior text is kept.
                int rc = LoadString(hModule, resId, resBuffer, resBuffer.Capacity+1);
                if (rc == 0) 
                {
                    if (!loaded)
                        FreeLibrary(hModule);
                    return;
                }

                if (!loaded) 
                {
                    FreeLibrary(hModule);
                }

                //Transfer the results, if any.
                m_localName = resBuffer.ToString();
            }
            catch
            {
            }
        }

        /// <summary>
        /// A cached file name for this root wins. Otherwise a composite pattern is formatted, given
        /// ".dll" and cached, while a plain name is returned unchanged and uncached, so the
        /// composite test runs again on each call.
        /// </summary>
        private string buildResourceDllName(string strRoot)
        {
            string strDllName;
            if(CacheManager.findDllName(strRoot, out strDllName))
                return strDllName;

            //use the resourceDllName as presented if it is not a composite.
            if(isComposite(m_resourceDllName))
            {
                string strLangAbbrev = PropertyUtilities.getLangAbbrev();
                // Still empty when passed to Format below, so placeholders {2} and {3} are both
                // filled with empty strings, while {0} gets the language abbreviation and {1} the
                // product version.
                string strComposite = string.Empty;

                //{0}{1}{2}{3}
                //0=langAbbrev
                //1=acMajorVersion
                //2=acMinorVersion
                //3=compositeType

                strComposite = string.Format(m_resourceDllName, strLangAbbrev, ProductInformation.AutoCADVersion, "", strComposite);
                // Example: "ax{1}res" becomes "ax", the version value and "res", then ".dll" is
                // added and the result is cached under the unformatted root.
                strDllName = strComposite + ".dll";
                CacheManager.insertDllName(strRoot, strDllName);
                return strDllName;
            }
            else
            {
                return strRoot;
            }
        }

        /// <summary>
        /// A text is composite only if it holds at least one {n} token and every n lies from 0 to
        /// 3. Examples: "ax{1}res" gives true, "AecBaseRes" gives false (no tokens), "x{4}" gives
        /// false. A null text makes Matches throw ArgumentNullException, which the
        /// ArgumentException handler catches, giving false.
        /// </summary>
        protected static bool isComposite(string text)
        {
			try
			{
				Regex rx = new Regex(@"\{[0-9]+\}");
				MatchCollection mc = rx.Matches(text);
				string aNumber = string.Empty;
				int value = 0;
				int last = mc.Count;

				if (last == 0)
				{
					return false;
				}

				for(int i = 0; i < last; ++i)
				{
					aNumber = mc[i].Value.TrimStart('{').TrimEnd('}');
					value = System.Convert.ToInt32(aNumber);
					if (value < 0 || value > 3)
					{
						return false;
					}
				}

				return true;
			}
			catch (System.ArgumentException)
			{
			}
    
			return false;
        }

		/// <summary>
		/// Tokens are compared by their exact text and each distinct token is counted once; the
		/// count is cached per text. Example: "{0} by {1} of {0}" gives 2, and "{0}" and "{00}"
		/// count as two.
		/// </summary>
		public static int getCompositeItemCount(string text)
		{
            int nCount;

            if(CacheManager.findPropString(text, out nCount))
                return nCount;

            //Count the unique number of composite items.
            ArrayList cmpItems = new ArrayList();
			try
			{
				Regex rx = new Regex(@"\{[0-9]+\}");
				MatchCollection mc = rx.Matches(text);
				string aNumber = string.Empty;
				int last = mc.Count;

				for(int i = 0; i < last; ++i)
				{
					aNumber = mc[i].Value;
					if (!cmpItems.Contains(aNumber))
					{
						cmpItems.Add(aNumber);
					}
				}
			}
			catch (System.ArgumentException)
			{
			}
    
            nCount = cmpItems.Count;

            CacheManager.insertPropString(text, nCount);

			return nCount;
		}

        #endregion

        ////////////////////////////////////////////////////////////////////
        //
        // Data
        //
        #region ---------- Data -----------

        //DLL import data
        private const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;
        private const uint DONT_RESOLVE_DLL_REFERENCES = 0x00000001;
        private const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;
        private const uint LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010;

        /// <summary>
        /// Read only when a load runs; 0 is also what the LocalText setter leaves behind.
        /// </summary>
        private uint m_resourceId = 0;

        private string m_localName = string.Empty;
        /// <summary>
        /// True while a resource load is pending: set by the resource constructors and setters,
        /// cleared by the first load attempt and by the LocalText setter.
        /// </summary>
        private bool m_loadResource = false;
        /// <summary>
        /// Library base name or placeholder pattern; while it is empty, setting ResourceId does not
        /// arm a load.
        /// </summary>
        private string m_resourceDllName = string.Empty;

        #endregion

        //////////////////////////////////////////////////////////////////////
        //
        // DLL imports
        //
        #region ------- DLL imports -----

        [DllImport("kernel32", EntryPoint = "GetModuleHandle")]
        extern static IntPtr GetModuleHandle(string moduleName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public extern static uint GetModuleFileName([In] IntPtr hModule, [Out] StringBuilder lpFilename, [In, MarshalAs(UnmanagedType.U4)] int nSize);

        [DllImport("user32.dll")]
        private extern static int LoadString(IntPtr hInstance, uint uID, StringBuilder lpBuffer, int nBufferMax);

        [DllImport("kernel32.dll")]
        private extern static IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private extern static bool FreeLibrary (IntPtr hModule);

        #endregion
 
	}
}
