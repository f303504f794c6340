using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

using NativeMethods = global::ImeAutoInternal.NativeMethods;

namespace MS.Internal.Mita.Input
{
    /// <summary>
    /// Information about a keyboard layout (i.e. hkl) that can be used to check the name and hkl of the keyboard layout
    /// and switch the current thread to it via APIs.
    /// </summary>
    public class KeyboardLayoutItem
    {
        /// <summary>
        /// Buffer size in characters for the string that SHLoadIndirectString resolves in
        /// LocalizedNameFromName.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// These fields are filled only by the FromInputLanguage and FromKeyboardProfile factories
        /// in this class. Callers read them through the getters below, which have no setters.
        /// </summary>
        internal CultureInfo cultureInfo;
        internal IntPtr hkl;
        internal string name;
        internal string localizedName;
        internal string internalKeyboardLayoutName;
        internal string internalPreloadValue;
        
        /// <summary>
        /// Internal, so instances come only from the factories. Until a factory fills them, every
        /// field stays null or IntPtr.Zero.
        /// </summary>
        internal KeyboardLayoutItem()
        {
            this.cultureInfo    = null;
            this.hkl            = IntPtr.Zero;
            this.name           = null;
            this.localizedName  = null;
            this.internalKeyboardLayoutName = null;
            this.internalPreloadValue = null;
        }
        
        /// <summary>
        /// CultureInfo of this keyboard layout.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                return this.cultureInfo;
            }
        }

        /// <summary>
        /// HKL of this keyboard layout.
        /// </summary>
        public IntPtr HKL
        {
            get
            {
                return this.hkl;
            }
        }

        /// <summary>
        /// Name of this keyboard layout.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Internal keyboard layout name, i.e. the HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Keyboard Layouts subkey name of this keyboard layout.
        /// </summary>
        public string InternalKeyboardLayoutName
        {
            get
            {
                return this.internalKeyboardLayoutName;
            }
        }

        /// <summary>
        /// Internal preload value of this keyboard layout, i.e. the HKEY_CURRENT_USER\Keyboard Layout\Preload value of this keyboard layout.
        /// </summary>
        public string InternalPreloadValue
        {
            get
            {
                return this.internalPreloadValue;
            }
        }
        
        /// <summary>
        /// Localized name of this keyboard layout in the current user's Windows UI language.
        /// </summary>
        public string LocalizedName
        {
            get
            {
                return this.localizedName;
            }
        }

        /// <summary>
        /// Compare two KeyboardLayoutItem.
        /// </summary>
        /// <param name="keyboardLayoutItem">The other KeyboardLayoutItem to call this KeyboardLayoutItem.Equals() with.</param>
        /// <exception cref="System.ArgumentNullException">
        /// keyboardLayoutItem is null.
        /// </exception>
        public bool Equals(KeyboardLayoutItem keyboardLayoutItem)
        {
            // The comparison below dereferences the argument's CultureInfo, so null is rejected
            // here with ArgumentNullException.
            if (keyboardLayoutItem == null)
            {
                throw new ArgumentNullException("KeyboardLayoutItem cannot be null.");
            }

            // Only the language part (LANGID) of the LCIDs is compared.
            return((this.cultureInfo.LCID & 0xffff)  == (keyboardLayoutItem.CultureInfo.LCID & 0xffff) &&
                   this.hkl                          == keyboardLayoutItem.HKL &&
                   String.Compare(this.name,      keyboardLayoutItem.Name, true, CultureInfo.InvariantCulture) == 0 &&
                   String.Compare(this.localizedName, keyboardLayoutItem.LocalizedName, true, CultureInfo.InvariantCulture) == 0 &&
                   String.Compare(this.internalKeyboardLayoutName, keyboardLayoutItem.InternalKeyboardLayoutName, true, CultureInfo.InvariantCulture) == 0 &&
                   String.Compare(this.internalPreloadValue, keyboardLayoutItem.internalPreloadValue, true, CultureInfo.InvariantCulture) == 0 );
        }
        
        /// <summary>
        /// LCID and HKL are printed as eight hex digits. The handle is cast through int to uint so
        /// that a negative handle prints as its two's-complement bits, for example -1 as ffffffff,
        /// rather than with a minus sign.
        /// </summary>
        public override string ToString()
        {
            return string.Format("\"LayoutName:{0}\" CultureInfo:{1:x8} HKL:{2:x8} internalKeyboardLayoutName:{3} internalPreloadValue:{4}",
                                 this.name,
                                 this.cultureInfo.LCID,
                                 (uint)(int)this.hkl,
                                 this.internalKeyboardLayoutName,
                                 this.internalPreloadValue);
        }

        /// <summary>Retrieve the internal keyboard layout name from keyboard layout's name, since many languages have more than one
        /// keyboard layout.
        /// HKEY_CURRENT_USER\Keyboard Layout\Substitutes and HKEY_CURRENT_USER\Keyboard Layout\Preload refer to keyboard
        /// layouts by their full keyboard layout ID, so it is needed to find the preload value of a keyboard layout.
        /// </summary>
        /// <param name="name">Name of the keyboard layout.</param>
        internal static string InternalKeyboardLayoutNameFromName(string name)
        {
            // Each subkey name under Keyboard Layouts is a layout ID, and each subkey holds a
            // "Layout Text" value. The name is matched against that text case-insensitively, and
            // the first matching subkey is returned. The result is null when no subkey matches.
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Keyboard Layouts");
            string[]    subkeys     = registryKey.GetSubKeyNames();

            foreach(string subKey in subkeys)
            {
                RegistryKey subRegistryKey = registryKey.OpenSubKey(subKey);
                // A subkey without "Layout Text" yields null here, and null does not compare equal
                // to a non-null name.
                if (String.Compare(name, (string)subRegistryKey.GetValue("Layout Text"), true, CultureInfo.InvariantCulture) == 0)
                {
                    return subKey;
                }
            }

            return null;
        }

        /// <summary>
        /// Two lookups run in order. First, each Substitutes value name is the ID written to Preload
        /// and its data is a layout ID; on a match of the data, that value name is returned; a
        /// missing Substitutes key counts as empty. Second, the data of each Preload value is an
        /// ID; if the given ID is listed there, it is returned unchanged.
        /// The result is null when the ID appears in neither key.
        /// </summary>
        internal static string InternalPreloadValueFromInternalKeyboardLayoutName(string internalKeyboardLayoutName)
        {
            RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(@"Keyboard Layout\Substitutes");
            string[] valueNames = registryKey == null ? new string[0] : registryKey.GetValueNames();
            foreach(string valueName in valueNames)
            {
                if (String.Compare(internalKeyboardLayoutName, (string)registryKey.GetValue(valueName), true, CultureInfo.InvariantCulture) == 0)
                {
                    return valueName;
                }
            }
                
            // Reached only when no substitute is registered for this layout ID.
            registryKey = Registry.CurrentUser.OpenSubKey(@"Keyboard Layout\Preload");
            valueNames  = registryKey.GetValueNames();
            foreach(string valueName in valueNames)
            {
                if (String.Compare((string)registryKey.GetValue(valueName), internalKeyboardLayoutName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return internalKeyboardLayoutName;
                }
            }

            return null;
        }
    
        /// <summary>Retrieve the localized keyboard layout name in Windows UI language.</summary>
        /// <param name="name">Name of the keyboard layout.</param>
        internal static string LocalizedNameFromName(string name)
        {
            // The localized name needs the registry subkey, so the display name is first mapped
            // back to its layout ID. A name that is not registered yields null.
            string internalKeyboardLayoutName = KeyboardLayoutItem.InternalKeyboardLayoutNameFromName(name);
            if (internalKeyboardLayoutName != null)
            {
                RegistryKey registryKey          = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Keyboard Layouts");
                RegistryKey subRegistryKey       = registryKey.OpenSubKey(internalKeyboardLayoutName);
                // "Layout Display Name" is read first. "System Layout Display Name" is read only
                // when the first value is absent.
                string      multiLanguageLayoutName = (string)subRegistryKey.GetValue("Layout Display Name");
                
                if (multiLanguageLayoutName == null)
                {
                    multiLanguageLayoutName = (string)subRegistryKey.GetValue("System Layout Display Name");
                }

                if (multiLanguageLayoutName != null)
                {
                    StringBuilder buff = new StringBuilder(MAX_PATH);
                    // SHLoadIndirectString returns S_OK (0) on success. Any other HRESULT makes
                    // this method return null.
                    if (ImeSharedInterface.Win32.S_OK == NativeMethods.SHLoadIndirectString(multiLanguageLayoutName, buff, buff.Capacity+1, IntPtr.Zero))
                    {
                        return buff.ToString();
                    }
                }
            }
            
            return null;
        }
        
        /// <summary>Create a KeyboardLayoutItem object from an InputLanguage object</summary>
        internal static KeyboardLayoutItem FromInputLanguage(InputLanguage inputLanguage)
        {
            KeyboardLayoutItem keyboardLayoutItem = new KeyboardLayoutItem();
            if (keyboardLayoutItem != null)
            {
                keyboardLayoutItem.name = inputLanguage.LayoutName;
                // If we couldn't get a proper layout name from Windows, determine its name from its internal keyboard layout name.
                if (String.Compare(keyboardLayoutItem.name, "Unknown layout", true, CultureInfo.InvariantCulture) == 0)
                {
                    // Fallback path. The culture's KeyboardLayoutId is formatted as eight
                    // lowercase hex digits, the same form as the registry subkey names; for
                    // example, 1033 becomes "00000409". The loop does not stop at the first hit,
                    // so the last matching entry in AllLayouts supplies the name.
                    string internalKeyboardLayoutNameString = String.Format("{0:x8}", inputLanguage.Culture.KeyboardLayoutId);
                    for (int i = 0; i < KeyboardLayout.AllLayouts.Count; ++i)
                    {
                        if (String.Compare(internalKeyboardLayoutNameString, KeyboardLayout.AllLayouts[i].InternalKeyboardLayoutName, true, CultureInfo.InvariantCulture) == 0)
                        {
                            keyboardLayoutItem.name = KeyboardLayout.AllLayouts[i].Name;
                        }
                    }
                }
                
                // The name must be final before the lookups below, because each one resolves from
                // it. The preload value also depends on the internal name computed just before it.
                keyboardLayoutItem.hkl = inputLanguage.Handle;
                keyboardLayoutItem.cultureInfo = inputLanguage.Culture;
                keyboardLayoutItem.localizedName = LocalizedNameFromName(keyboardLayoutItem.name);
                keyboardLayoutItem.internalKeyboardLayoutName = InternalKeyboardLayoutNameFromName(keyboardLayoutItem.name);
                keyboardLayoutItem.internalPreloadValue = InternalPreloadValueFromInternalKeyboardLayoutName(keyboardLayoutItem.internalKeyboardLayoutName);
            }
                            
            return keyboardLayoutItem;
        }

        /// <summary>
        /// The profile's description serves as both the name and the localized name, so the
        /// registry is consulted only for the preload value.
        /// </summary>
        internal static KeyboardLayoutItem FromKeyboardProfile(NativeMethods.IA_KEYBOARDPROFILE keyboardProfile)
        {
            KeyboardLayoutItem keyboardLayoutItem = new KeyboardLayoutItem();
            if (keyboardLayoutItem != null)
            {
                keyboardLayoutItem.name = keyboardProfile.szDescription;
                keyboardLayoutItem.hkl = keyboardProfile.hkl;
                // langid alone is used as the LCID, so the sort ID bits above the low 16 bits are
                // zero.
                keyboardLayoutItem.cultureInfo = new CultureInfo(keyboardProfile.langid);
                keyboardLayoutItem.localizedName = keyboardLayoutItem.name;
                // hklSubstitute is formatted as eight hex digits to match the registry subkey
                // names; for example, 0x409 becomes "00000409".
                keyboardLayoutItem.internalKeyboardLayoutName = String.Format("{0:x8}", (int)keyboardProfile.hklSubstitute);
                keyboardLayoutItem.internalPreloadValue = InternalPreloadValueFromInternalKeyboardLayoutName(keyboardLayoutItem.internalKeyboardLayoutName);
            }

            return keyboardLayoutItem;
        }
    }
}
