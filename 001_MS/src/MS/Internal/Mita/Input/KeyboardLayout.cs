using System;
using System.Collections;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Windows.Automation;
using Microsoft.Win32;
using MS.Internal.Mita.Foundation;
using ImeAutoInternal;

namespace MS.Internal.Mita.Input
{
    /// <summary>
    /// A ApplicationException class for KeyboardLayout class.
    /// </summary>
    public class KeyboardLayoutException : ApplicationException
    {

        /// <summary>
        /// A constructor for KeyboardLayoutException class.
        /// </summary>
        public KeyboardLayoutException()
            : base()
        {
        }

        /// <summary>
        /// A constructor for KeyboardLayoutException class.
        /// </summary>
        /// <param name="message">A message for exception handling.</param>
        public KeyboardLayoutException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// A constructor for KeyboardLayoutException class.
        /// </summary>
        /// <param name="message">A message for exception handling.</param>
        /// <param name="innerException">An inner exception.</param>
        public KeyboardLayoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A utility class to control the keyboard layout.
    /// </summary>
    public sealed class KeyboardLayout
    {
        /// <summary>
        /// Gets the wrapper class of active input method.
        /// </summary>
        public static InputMethod InputMethod
        {
            get
            {
                return InputMethod.Current;
            }
        }

        /// <summary>
        /// Gets a collection of all the layouts registered in registry.
        /// It may include layouts which are currently disabled.
        /// </summary>
        public static KeyboardLayoutItemCollection AllLayouts
        {
            get
            {
                // The collection is built once and cached for the life of the process, so layouts
                // registered after the first call never appear in it. It is cached only once
                // complete, so a failed build is tried again on the next call.
                if (allLayouts == null)
                {
                    try
                    {
                        KeyboardLayoutItemCollection list = new KeyboardLayoutItemCollection();
                        
                        // Create a list of LCID's of all the cultures supported by Windows.NET Framework.
                        ArrayList cultureList = new ArrayList();
                        CultureInfo[] cultureInfoArray = 
                            CultureInfo.GetCultures(CultureTypes.SpecificCultures);
                        foreach (CultureInfo cultureInfo in cultureInfoArray)
                        {
                            cultureList.Add(cultureInfo.LCID);
                        }

                        RegistryKey registryKey =
                            Registry.LocalMachine.OpenSubKey(
                                "SYSTEM\\CurrentControlSet\\Control\\Keyboard Layouts"
                                );

                        string[] subKeyNames = registryKey.GetSubKeyNames();
                        foreach (string subKeyName in subKeyNames)
                        {
                            // Subkeys whose language id is not a .NET specific culture are
                            // skipped, so AllLayouts can hold fewer entries than the registry.
                            RegistryKey layoutKey = registryKey.OpenSubKey(subKeyName);

                            // Check if the LCID of the subkey natches any of the ones in the list.
                            if (cultureList.Contains(
                                    int.Parse(subKeyName, NumberStyles.HexNumber) & 0xffff)
                                )
                            {
                                KeyboardLayoutItem layoutItem =
                                    new KeyboardLayoutItem();
                                layoutItem.cultureInfo =
                                    new CultureInfo(
                                        int.Parse(subKeyName, NumberStyles.HexNumber) & 0xffff);
                                // Registry entries have no HKL of their own, so hkl stays zero.
                                // That means Find(IntPtr) on AllLayouts only matches IntPtr.Zero.
                                layoutItem.hkl = IntPtr.Zero;
                                layoutItem.internalPreloadValue = null;
                                layoutItem.internalKeyboardLayoutName = subKeyName;
                                layoutItem.name = (string)layoutKey.GetValue("Layout Text");
                                layoutItem.localizedName =
                                    KeyboardLayoutItem.LocalizedNameFromName(layoutItem.name);
                                list.Add(layoutItem);
                            }
                            layoutKey.Close();
                        }
                        registryKey.Close();
                        allLayouts = list;
                    }
                    catch (Exception)
                    {
                        // Any failure while reading the registry or parsing a subkey name ends up
                        // here. The original exception is not kept as the inner exception.
                        throw new KeyboardLayoutException(
                            "Failed to collect all layouts in the system.");
                    }
                }
                return allLayouts;
            }
        }

        /// <summary>
        /// Gets a collection of enabled layouts by accessing the properties of InputLanguage of NetFX.  Note that all TSF layouts are enabled since InputLanguage doesn't tell TSF layouts.
        /// </summary>
        public static KeyboardLayoutItemCollection EnabledLayouts
        {
            get
            {
                KeyboardLayoutItemCollection keyboardLayoutItemCollection = new KeyboardLayoutItemCollection();

                // A new object is never null, so this branch never throws. Any item that fails to
                // convert makes the whole property throw instead of skipping that item.
                if (keyboardLayoutItemCollection != null)
                {
                    foreach (InputLanguage inputLanguage in InputLanguage.InstalledInputLanguages)
                    {
                        KeyboardLayoutItem keyboardLayoutItem =
                            KeyboardLayoutItem.FromInputLanguage(inputLanguage);
                        if (keyboardLayoutItem != null)
                        {
                            keyboardLayoutItemCollection.Add(keyboardLayoutItem);
                        }
                        else
                        {
                            throw new KeyboardLayoutException(
                                "Failed to collect the enabled layouts.");
                        }
                    }
                }
                else
                {
                    throw new KeyboardLayoutException(
                        "Failed to collect the enabled layouts.");
                }
                return keyboardLayoutItemCollection;
            }
        }

        /// <summary>
        /// Gets the default layout item of the system.
        /// </summary>
        public static KeyboardLayoutItem DefaultLayout
        {
            get
            {
                KeyboardLayoutItem keyboardLayoutItem = KeyboardLayoutItem.FromInputLanguage(InputLanguage.DefaultInputLanguage);

                if (keyboardLayoutItem == null)
                {
                    throw new KeyboardLayoutException(
                        "Failed to get the default layouts.");
                }

                return keyboardLayoutItem;
            }
        }

        /// <summary>
        /// Activates keyboard layout.<br/>
        /// If multiple enabled layouts with the same culture info exist, one of them will be activated,
        /// so that TSF textservice with the same culture info can't be activated.
        /// </summary>
        /// <param name="uiObject">A UI object of window/control to activate the input language.</param>
        /// <param name="cultureInfo">A CultureInfo object of InputLanguage enabled.</param>
        [CLSCompliant(false)]
        public static void Activate(UIObject uiObject, CultureInfo cultureInfo)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException(
                    "uiObject cannot be null.");
            }

            if (cultureInfo == null)
            {
                throw new ArgumentNullException(
                    "CultureInfo cannot be null.");
            }

            // Matching is by language id only, so when several enabled layouts share a culture,
            // the first one in InstalledInputLanguages is activated.
            InputLanguage inputLanguage = GetInputLanguage(cultureInfo);

            if (inputLanguage != null)
            {
                IntPtr hwnd = HwndFromUIObject(uiObject);

                if (hwnd != IntPtr.Zero)
                {
                    if (!NativeMethods.IaActivateKeyboardLayout(hwnd, inputLanguage.Handle))
                    {
                        throw new KeyboardLayoutException(
                            "Failed to activate the keyboard layout.");
                    }
                }
                else
                {
                    throw new KeyboardLayoutException(
                         "Failed to get NativeWindowHandle from the UIObject.");
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "No keyboard layout of this cultureInfo is currently enabled.");
            }
        }

        /// <summary>
        /// Activates keyboard layout.
        /// </summary>
        /// <param name="uiObject">A UI object of window/control to activate the input language.</param>
        /// <param name="name">A string name of InputLanguage.</param>
        [CLSCompliant(false)]
        public static void Activate(UIObject uiObject, string name)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException(
                    "uiObject cannot be null.");
            }

            if (name == null)
            {
                throw new ArgumentNullException(
                    "Name cannot be null.");
            }

            InputLanguage inputLanguage = GetInputLanguage(name);

            if (inputLanguage != null)
            {
                IntPtr hwnd = HwndFromUIObject(uiObject);

                if (hwnd != IntPtr.Zero)
                {
                    if (!NativeMethods.IaActivateKeyboardLayout(hwnd, inputLanguage.Handle))
                    {
                        throw new KeyboardLayoutException(
                            "Failed to activate the keyboard layout.");
                    }
                }
                else
                {
                    throw new KeyboardLayoutException(
                         "Failed to get NativeWindowHandle from the UIObject.");
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "A keyboard layout of this name is currently not enabled.");
            }
        }

        /// <summary>
        /// Activates keyboard layout.
        /// </summary>
        /// <param name="uiObject">A UI object of window/control to activate the input language.</param>
        /// <param name="keyboardLayoutItem">A KeyboardLayoutItem to activate.</param>
        [CLSCompliant(false)]
        public static void Activate(UIObject uiObject, KeyboardLayoutItem keyboardLayoutItem)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException(
                    "uiObject cannot be null.");
            }

            if (keyboardLayoutItem == null)
            {
                throw new ArgumentNullException(
                    "KeyboardLayoutItem cannot be null.");
            }

            InputLanguage inputLanguage = GetInputLanguage(keyboardLayoutItem);

            if (inputLanguage != null)
            {
                IntPtr hwnd = HwndFromUIObject(uiObject);

                if (hwnd != IntPtr.Zero)
                {
                    // The item's own HKL is activated here rather than inputLanguage.Handle.
                    // GetInputLanguage only confirms that an equal item is currently installed.
                    if (!NativeMethods.IaActivateKeyboardLayout(hwnd, keyboardLayoutItem.HKL))
                    {
                        throw new KeyboardLayoutException(
                            "Failed to activate the keyboard layout.");
                    }
                }
                else
                {
                    throw new KeyboardLayoutException(
                         "Failed to get NativeWindowHandle from the UIObject.");
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "This keyboard layout is currently not enabled.");
            }
        }

        /// <summary>
        /// Activates keyboard layout.
        /// </summary>
        /// <param name="uiObject">A UI object of window/control to activate the input language.</param>
        /// <param name="hkl">An IntPtr to activate as HKL.</param>
        [CLSCompliant(false)]
        public static void Activate(UIObject uiObject, IntPtr hkl)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException(
                    "uiObject cannot be null.");
            }

            InputLanguage inputLanguage = GetInputLanguage(hkl);

            if (inputLanguage != null)
            {
                IntPtr hwnd = HwndFromUIObject(uiObject);

                if (hwnd != IntPtr.Zero)
                {
                    if (!NativeMethods.IaActivateKeyboardLayout(hwnd, hkl))
                    {
                        throw new KeyboardLayoutException(
                            "Failed to activate the keyboard layout.");
                    }
                }
                else
                {
                    throw new KeyboardLayoutException(
                         "Failed to get NativeWindowHandle from the UIObject.");
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "A keyboard layout of this hkl is currently not enabled.");
            }
        }

        /// <summary>
        /// Gets the current layout.
        /// </summary>
        /// <param name="uiObject">A UI object of window/control that is active.</param>
        /// <returns>A KeyboardLayoutItem object representing the current layout.</returns>
        [CLSCompliant(false)]
        public static KeyboardLayoutItem GetCurrentLayout(UIObject uiObject)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException(
                    "uiObject cannot be null.");
            }

            KeyboardLayoutItem keyboardLayoutItem = null;

            IntPtr hwnd = HwndFromUIObject(uiObject);

            if (hwnd != IntPtr.Zero)
            {
                // Retrieve the current layout.
                IntPtr systemHkl = NativeMethods.IaGetKeyboardLayout(hwnd);
            
                InputLanguage inputLanguage = GetInputLanguage(systemHkl);
            
                // When the window's HKL is not among the installed input languages, null is
                // returned rather than an exception being thrown.
                if (inputLanguage != null)
                {
                    keyboardLayoutItem = KeyboardLayoutItem.FromInputLanguage(inputLanguage);
            
                    if (keyboardLayoutItem == null)
                    {
                        throw new KeyboardLayoutException(
                            "Failed to get the current kebyoard layout.");
                    }
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "Failed to get NativeWindowHandle from the UIObject.");
            }  

            return keyboardLayoutItem;
        }

        /// <summary>
        /// Gets the current TSF layout.
        /// </summary>
        /// <param name="uiObject">A UI object of window/control that is active.</param>
        /// <returns>A KeyboardLayoutItem object representing the current TSF layout.</returns>
        [CLSCompliant(false)]
        public static KeyboardLayoutItem GetCurrentTsfLayout(UIObject uiObject)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException(
                    "uiObject cannot be null.");
            }

            KeyboardLayoutItem keyboardLayoutItem = null;

            IntPtr hwnd = HwndFromUIObject(uiObject);

            if (hwnd != IntPtr.Zero)
            {
                bool isTextService = false;

                // The TSF check runs first because a current profile is only read for TSF text
                // services. Non-TSF layouts throw instead of returning null.
                if (!NativeMethods.IaIsCurrentKeyboardTsfTextService(hwnd, out isTextService))
                {
                    throw new KeyboardLayoutException(
                        "Failed to get the information of the current keyboard layout.");
                }

                if (isTextService)
                {
                    NativeMethods.IA_KEYBOARDPROFILE keyboardProfile = new NativeMethods.IA_KEYBOARDPROFILE();

                    if (NativeMethods.IaGetCurrentKeyboardProfile(hwnd, out keyboardProfile))
                    {
                        keyboardLayoutItem = KeyboardLayoutItem.FromKeyboardProfile(keyboardProfile);
                    }
                    else
                    {
                        throw new KeyboardLayoutException(
                            "Failed to get the current keyboard profile.");
                    }
                }
                else
                {
                    throw new KeyboardLayoutException(
                        "The current layout is not TsfTextService.");
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "Failed to get NativeWindowHandle from the UIObject.");
            }  

            return keyboardLayoutItem;
        }

        /// <summary>
        /// Loads a named keyboard layout.
        /// </summary>
        /// <param name="cultureInfo">A CultureInfo object to load.</param>
        public static void Load(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException(
                    "CultureInfo cannot be null.");
            }

            // If a layout with the same language is already installed, nothing is done.
            if (GetInputLanguage(cultureInfo) == null)
            {
                // The profile is enabled before the layout is loaded, so a failed enable throws
                // and LoadKeyboardLayout is never reached.
                EnableKeyboard(cultureInfo);

                // The culture's KeyboardLayoutId is formatted as the eight-digit hex layout name
                // LoadKeyboardLayout expects; for example 0x0411 becomes "00000411".
                string name = String.Format("{0:x8}", cultureInfo.KeyboardLayoutId);
                IntPtr hkl = NativeMethods.LoadKeyboardLayout(name, 
                    2u
                    );

                if (hkl == IntPtr.Zero)
                {
                    throw new KeyboardLayoutException(
                        "Failed to load the keyboard layout.");
                }
            }
        }

        /// <summary>
        /// Loads a named keyboard layout.
        /// </summary>
        /// <param name="name">A name of the layout in the form of CultureInfo.Name or CultureInfo.EnglishName or CultureInfo.NativeName or the layout name in HKLM\...\Control\KeyboardLayouts\*\"Layout Text".</param>
        public static void Load(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(
                    "Name cannot be null.");
            }

            if (GetInputLanguage(name) == null)
            {
                string internalKeyboardLayoutName = 
                    KeyboardLayoutItem.InternalKeyboardLayoutNameFromName(name);

                IntPtr hkl = IntPtr.Zero;

                // When the name is not found in the registry layout text, hkl stays zero and the
                // load-failure exception below is thrown.
                if (internalKeyboardLayoutName != null)
                {
                    hkl = NativeMethods.LoadKeyboardLayout(internalKeyboardLayoutName, 
                        2u
                        );
                }

                if (hkl == IntPtr.Zero)
                    {
                    throw new KeyboardLayoutException(
                        "Failed to load the keyboard layout.");
                }

            }
        }

        /// <summary>
        /// Loads a named keyboard layout.
        /// </summary>
        /// <param name="hkl">An IntPtr of the layout.</param>
        public static void Load(IntPtr hkl)
        {
            // The HKL is cut to 32 bits and formatted as an eight-digit hex name. On a 64-bit
            // process, a handle that does not fit in Int32 makes the cast throw OverflowException.
            string name = String.Format("{0:x8}", (int)hkl);
            IntPtr newHkl = NativeMethods.LoadKeyboardLayout(name, 
                2u
                );

            if (newHkl == IntPtr.Zero)
            {
                throw new KeyboardLayoutException(
                    "Failed to load the keyboard layout.");
            }
        }

        /// <summary>
        /// Unloads a named keyboard layout.
        /// </summary>
        /// <param name="name">A name of the layout in the form of CultureInfo.Name or CultureInfo.EnglishName or CultureInfo.NativeName or the layout name in HKLM\...\Control\KeyboardLayouts\*\"Layout Text".</param>
        public static void Unload(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(
                    "Name cannot be null.");
            }

            InputLanguage inputLanguage = GetInputLanguage(name);

            if (inputLanguage != null)
            {
                // The handle of the installed language found by name is unloaded. A name that
                // matches no installed language throws the same message as a failed unload.
                if (!NativeMethods.UnloadKeyboardLayout(inputLanguage.Handle))
                {
                    throw new KeyboardLayoutException(
                        "Failed to unload the keyboard layout.");
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "Failed to unload the keyboard layout.");
            }
        }

        /// <summary>
        /// Unloads a named keyboard layout.
        /// </summary>
        /// <param name="keyboardLayoutItem">A KeyboardLayoutItem of the layout.</param>
        public static void Unload(KeyboardLayoutItem keyboardLayoutItem)
        {
            if (keyboardLayoutItem == null)
            {
                throw new ArgumentNullException(
                    "KeyboardLayoutItem cannot be null.");
            }

            InputLanguage inputLanguage = GetInputLanguage(keyboardLayoutItem);

            if (inputLanguage != null)
            {
                if (!NativeMethods.UnloadKeyboardLayout(keyboardLayoutItem.HKL))
                {
                    throw new KeyboardLayoutException(
                        "Failed to unload the keyboard layout.");
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                    "Failed to unload the keyboard layout.");
            }
        }

        /// <summary>
        /// Unloads a named keyboard layout.
        /// </summary>
        /// <param name="hkl">An IntPtr of the layout.</param>
        public static void Unload(IntPtr hkl)
        {
            // No enabled-layout check is made here, so the HKL goes straight to
            // UnloadKeyboardLayout.
            if (!NativeMethods.UnloadKeyboardLayout(hkl))
            {
                throw new KeyboardLayoutException(
                    "Failed to unload the keyboard layout.");
            }
        }

        /// <summary>
        /// Determines whether a keyboard layout of the specified culture is currently enabled.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo object of InputLanguage.</param>
        /// <returns>Returns whether the keyboard layout is enabled or not.</returns>
        public static bool IsEnabledKeyboard(CultureInfo inputLanguage)
        {
            if (GetInputLanguage(inputLanguage) != null)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Determines if the specified msinput.ime keyboard profile has been added to HKCU..\Control Panel\International\User Profile.
        /// </summary>
        /// <param name="msIme">A MicrosoftIme type of the keyboard profile.</param>
        /// <returns>Returns whether the keyboard layout is enabled or not.</returns>
        public static bool IsEnabledKeyboard(MicrosoftIme msIme)
        {
            bool enabled = false;
            NativeMethods.IA_KEYBOARDPROFILE keyboardProfile;

            if (InputMethod.ImeLookup.FindEnabledKeyboardProfile(msIme, out keyboardProfile))
            {
                enabled = true;
            }

            return enabled;
        }

        /// <summary>
        /// Determines if the specified keyboard profile has been added to HKCU..\Control Panel\International\User Profile.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo type of the keyboard profile.</param>
        /// <param name="internalKeyboardLayoutName">The keyboard layout name of the keyboard profile.</param>
        /// <returns>Returns whether the keyboard layout is enabled or not.</returns>
        public static bool IsEnabledKeyboard
            (CultureInfo inputLanguage, string internalKeyboardLayoutName)
        {
            // The LCID is masked down to its 16-bit language id before being passed as the native
            // langid.
            short langid = (short)(inputLanguage.LCID & 0xffff);
            int layout = int.Parse(internalKeyboardLayoutName, NumberStyles.HexNumber);

            return NativeMethods.IaIsEnabledKeyboardProfile(langid, layout, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Determines if the specified TSF keyboard profile has been added to HKCU..\Control Panel\International\User Profile.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo type of the keyboard profile.</param>
        /// <param name="textServiceClsid">The CLSID of the TSF text service of the keyboard profile.</param>
        /// <param name="profileGuid">The GUID profile of the TSF text service of the keyboard profile.</param>
        /// <returns>Returns whether the keyboard layout is enabled or not.</returns>
        public static bool IsEnabledKeyboard
            (CultureInfo inputLanguage, Guid textServiceClsid, Guid profileGuid)
        {
            short langid = (short)(inputLanguage.LCID & 0xffff);

            return NativeMethods.IaIsEnabledKeyboardProfile(langid, 0, textServiceClsid, profileGuid);
        }

        /// <summary>
        /// Enables the keyboard and make it appear in the language bar.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo object of InputLanguage.</param>
        public static void EnableKeyboard(CultureInfo inputLanguage)
        {
            // Add the keyboard supported as an installed language (if it is not).
            MicrosoftIme msIme = MicrosoftIme.Null;
            // The Japanese, Korean, and Chinese LCIDs are sent through their default IME profile.
            // Every other LCID takes its layout from intl.inf through
            // GetKeyboardLayoutForLanguage.
            if (inputLanguage.LCID == 0x0411) msIme = MicrosoftIme.JapaneseDefaultIme;
            else if (inputLanguage.LCID == 0x0412) msIme = MicrosoftIme.KoreanDefaultIme;
            else if ((inputLanguage.LCID == 0x0404) ||
                (inputLanguage.LCID == 0x0c04)
                ) msIme = MicrosoftIme.ChineseTraditionalDefaultIme;
            else if ((inputLanguage.LCID == 0x0804) ||
                (inputLanguage.LCID == 0x1004) ||
                (inputLanguage.LCID == 0x1404)
                ) msIme = MicrosoftIme.ChineseSimplifiedDefaultIme;

            if (msIme == MicrosoftIme.Null)
            {
                short langid;
                string layout;

                if (GetKeyboardLayoutForLanguage(inputLanguage, true, out langid, out layout))
                {
                    // The langid chosen from intl.inf can differ from the requested culture, for
                    // example when the exact langid was not listed.
                    EnableKeyboard(new CultureInfo(langid), layout);
                }
                else
                {
                    throw new KeyboardLayoutException(
                               string.Format(
                                   "Failed on GetKeyboardLayoutForLanguage(LANGID:0x{0:x4} ({1}))"
                                   , inputLanguage.LCID
                                   , inputLanguage.EnglishName
                                   )
                               );
                }
            }
            else
            {
                EnableKeyboard(msIme);
            }
        }

        /// <summary>
        /// Enables the keyboard and make it appear in the language bar.
        /// </summary>
        /// <param name="msIme">A MicrosoftIme type of the keyboard profile.</param>
        public static void EnableKeyboard(MicrosoftIme msIme)
        {
            NativeMethods.IA_KEYBOARDPROFILE keyboardProfile;

            // Enabling searches installed profiles, while disabling below searches enabled ones,
            // so a profile that is not currently enabled cannot be disabled through MicrosoftIme.
            if (InputMethod.ImeLookup.FindInstalledKeyboardProfile(msIme, out keyboardProfile))
            {
                if (keyboardProfile.fTextService)
                {
                    EnableKeyboard(
                        new CultureInfo(keyboardProfile.langid), 
                        keyboardProfile.clsid, 
                        keyboardProfile.guidProfile);
                }
                else
                {
                    // For a non-TSF profile, the layout part of the HKL is formatted as an
                    // eight-digit hex name and passed to the string overload.
                    string layout = String.Format(
                                        "{0:x8}", NativeMethods.GetKeyboardLayoutFromHkl(keyboardProfile.hkl)
                                        );
                    EnableKeyboard(new CultureInfo(keyboardProfile.langid), layout);
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                            String.Format(
                                "Failed on FindInstalledKeyboardProfile(MicrosoftIme.{0})"
                                , msIme
                                )
                            );
            }
        }

        /// <summary>
        /// Enables the keyboard and make it appear in the language bar.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo type of the keyboard profile.</param>
        /// <param name="internalKeyboardLayoutName">The keyboard layout name of the keyboard profile. ex) "00000409", "00000411" (hex)</param>
        public static void EnableKeyboard
            (CultureInfo inputLanguage, string internalKeyboardLayoutName)
        {
            short langid = (short)(inputLanguage.LCID & 0xffff);
            // internalKeyboardLayoutName must be a hex string such as "00000409". Anything else
            // makes int.Parse throw FormatException before the native call is made.
            int layout = int.Parse(internalKeyboardLayoutName, NumberStyles.HexNumber);

            if (!NativeMethods.IaEnableKeyboardProfile(true, langid, layout, IntPtr.Zero, IntPtr.Zero, false))
            {
                throw new KeyboardLayoutException(
                            String.Format(
                                "Failed on native-code method IaEnableKeyboardProfile(langid:0x{0:x4} dwLayout:0x{1:x8})."
                                ,langid
                                ,layout
                                )
                            );
            }
        }

        /// <summary>
        /// Enables the keyboard and make it appear in the language bar.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo type of the keyboard profile.</param>
        /// <param name="textServiceClsid">The CLSID of the TSF text service of the keyboard profile.</param>
        /// <param name="profileGuid">The GUID profile of the TSF text service of the keyboard profile.</param>
        public static void EnableKeyboard(CultureInfo inputLanguage, Guid textServiceClsid, Guid profileGuid)
        {
            short langid = (short)(inputLanguage.LCID & 0xffff);

            // TSF profiles pass a layout of 0 and are identified by the CLSID and profile GUID
            // instead.
            if (!NativeMethods.IaEnableKeyboardProfile(true, langid, 0, textServiceClsid, profileGuid, false))
            {
                throw new KeyboardLayoutException(
                            String.Format(
                                "Failed on native-code method IaEnableKeyboardProfile(langid:0x{0:x4} clsid:{1} profileGuid:{2})."
                                ,langid
                                ,textServiceClsid
                                ,profileGuid
                                )
                            );
            }
        }

        /// <summary>
        /// Disables the keyboard and make it not appear in the language bar.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo object of InputLanguage.</param>
        public static void DisableKeyboard(CultureInfo inputLanguage)
        {
            MicrosoftIme msIme = MicrosoftIme.Null;
            if (inputLanguage.LCID == 0x0411) msIme = MicrosoftIme.JapaneseDefaultIme;
            else if (inputLanguage.LCID == 0x0412) msIme = MicrosoftIme.KoreanDefaultIme;
            else if ((inputLanguage.LCID == 0x0404) ||
                (inputLanguage.LCID == 0x0c04)
                ) msIme = MicrosoftIme.ChineseTraditionalDefaultIme;
            else if ((inputLanguage.LCID == 0x0804) ||
                (inputLanguage.LCID == 0x1004) ||
                (inputLanguage.LCID == 0x1404)
                ) msIme = MicrosoftIme.ChineseSimplifiedDefaultIme;

            if (msIme == MicrosoftIme.Null)
            {
                short langid;
                string layout;

                if (GetKeyboardLayoutForLanguage(inputLanguage, true, out langid, out layout))
                {
                    DisableKeyboard(new CultureInfo(langid), layout);
                }
                else
                {
                    throw new KeyboardLayoutException(
                               String.Format(
                                   "Failed on GetKeyboardLayoutForLanguage(LANGID:0x{0:x4} ({1}))"
                                   , inputLanguage.LCID
                                   , inputLanguage.EnglishName
                                   )
                               );
                }
            }
            else
            {
                DisableKeyboard(msIme);
            }
        }

        /// <summary>
        /// Disables the keyboard and make it not appear in the language bar.
        /// </summary>
        /// <param name="msIme">A MicrosoftIme type of the keyboard profile.</param>
        public static void DisableKeyboard(MicrosoftIme msIme)
        {
            NativeMethods.IA_KEYBOARDPROFILE keyboardProfile;

            if (InputMethod.ImeLookup.FindEnabledKeyboardProfile(msIme, out keyboardProfile))
            {
                if (keyboardProfile.fTextService)
                {
                    DisableKeyboard(
                        new CultureInfo(keyboardProfile.langid),
                        keyboardProfile.clsid,
                        keyboardProfile.guidProfile
                        );
                }
                else
                {
                    string layout = String.Format(
                        "{0:x8}", NativeMethods.GetKeyboardLayoutFromHkl(keyboardProfile.hkl)
                        );
                    DisableKeyboard(new CultureInfo(keyboardProfile.langid), layout);
                }
            }
            else
            {
                throw new KeyboardLayoutException(
                            String.Format(
                                "Failed on FindEnabledKeyboardProfile(MicrosoftIme.{0})"
                                , msIme
                                )
                            );
            }
        }

        /// <summary>
        /// Disables the keyboard and make it not appear in the language bar.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo type of the keyboard profile.</param>
        /// <param name="internalKeyboardLayoutName">The keyboard layout name of the keyboard profile. ex) "00000409", "00000411" (hex)</param>
        public static void DisableKeyboard
            (CultureInfo inputLanguage, string internalKeyboardLayoutName)
        {
            short langid = (short)(inputLanguage.LCID & 0xffff);
            int layout = int.Parse(internalKeyboardLayoutName, NumberStyles.HexNumber);

            if (!NativeMethods.IaEnableKeyboardProfile(false, langid, layout, IntPtr.Zero, IntPtr.Zero, false))
            {
                throw new KeyboardLayoutException(
                            String.Format(
                                "Failed on native-code method IaEnableKeyboardProfile(langid:0x{0:x4} dwLayout:0x{1:x8})."
                                , langid
                                , layout
                                )
                            );
            }
        }

        /// <summary>
        /// Disables the keyboard and make it not appear in the language bar.
        /// </summary>
        /// <param name="inputLanguage">A CultureInfo type of the keyboard profile.</param>
        /// <param name="textServiceClsid">The CLSID of the TSF text service of the keyboard profile.</param>
        /// <param name="profileGuid">The GUID profile of the TSF text service of the keyboard profile.</param>
        public static void DisableKeyboard(CultureInfo inputLanguage, Guid textServiceClsid, Guid profileGuid)
        {
            short langid = (short)(inputLanguage.LCID & 0xffff);

            if (!NativeMethods.IaEnableKeyboardProfile(false, langid, 0, textServiceClsid, profileGuid, false))
            {
                throw new KeyboardLayoutException(String.Format(
                    "Failed on native-code method IaEnableKeyboardProfile(langid:0x{0:x4} clsid:{1} profileGuid:{2})."
                    , langid, textServiceClsid, profileGuid));
            }
        }

        /// <summary>
        /// Gets keyboard layout for language from the Locales section of intl.inf.
        /// </summary>
        /// <param name="language">A CultureInfo object of InputLanguage.</param>
        /// <param name="excludeEnglishUS">Exclude English-US layout in the same language.</param>
        /// <param name="langid">A short variable to contain langid.</param>
        /// <param name="internalKeyboardLayoutName">A string to contain keyboard layout name.</param>
        /// <returns>Returns whether it is Successful or not.</returns>
        private static bool GetKeyboardLayoutForLanguage
            (CultureInfo language, bool excludeEnglishUS, out short langid, out string internalKeyboardLayoutName)
        {
            int nR;
            bool success = false;
            langid = 0;
            internalKeyboardLayoutName = "";

            // Build an intl.inf path.
            // For example : %SystemRoot%\Inf\intl.inf, %systemdrive%\winnt\inf\intl.inf
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(
                "SOFTWARE\\Microsoft\\Windows\\CurrentVersion");
            // DevicePath may hold environment variables such as %SystemRoot%, so it is expanded
            // before "\\intl.inf" is appended.
            string devicePath = (string) registryKey.GetValue("DevicePath");
            registryKey.Close();
            string keyPath = Environment.ExpandEnvironmentVariables(devicePath) + "\\intl.inf";

            // The intl.inf Locales key is the LCID written as eight lowercase hex digits, so LCID
            // 0x0411 becomes "00000411".
            string keyName = String.Format("{0:x8}", language.LCID);
            StringBuilder strReturnedString = new StringBuilder(260);

            // Get a layout file name from intl.inf.
            nR = NativeMethods.GetPrivateProfileString(
                        "Locales", keyName, "", 
                        strReturnedString, strReturnedString.Capacity, keyPath);

            // The layout files are divided lists by ','.
            // Get a layout file name by searching a target from the lists. 
            string[] strValueNameArray = strReturnedString.ToString().Split(new char[] {',', ':'});
            // Matching starts at index 4 because the first four fields of the Locales entry, split
            // on both ',' and ':', are not langid/layout pairs. After that, fields alternate as
            // langid then layout, so nR + 1 is read as the layout that goes with the langid at nR.
            for (nR = 4; nR < strValueNameArray.Length; nR += 2)
            {
                // An exact langid match wins first. If no field matches the LCID, the next loop
                // falls back to the first pair that passes the English(US) filter.
                if (language.LCID == int.Parse(strValueNameArray[nR], NumberStyles.HexNumber))
                {
                    success = true;
                    langid = (short)int.Parse(strValueNameArray[nR], NumberStyles.HexNumber);
                    // When the last field is a langid with no layout after it, nR + 1 runs past
                    // the end of the array and throws IndexOutOfRangeException instead of
                    // returning false.
                    internalKeyboardLayoutName = strValueNameArray[nR + 1];
                    break;
                }
            }

            // If we don't get a layout file name by the langid, we pick up langid and layout from the 
            // lists.  Usually the first pair of them should work. but English(US) is a wrong layout
            // in some cases.  We pick up a pair of langid and layout except English(US).
            if (!success)
            {
                for (nR = 4; nR < strValueNameArray.Length; nR += 2)
                {
                    // A pair is taken when exclusion is off, when the requested language is itself
                    // English(US), or when the pair's langid is not 0x0409. So 0x0409 is skipped
                    // only for non-English requests while excludeEnglishUS is set.
                    if ((!excludeEnglishUS) || 
                        (language.LCID == 0x0409) || 
                        (int.Parse(strValueNameArray[nR], NumberStyles.HexNumber) != 0x00000409))
                    {
                        success = true;
                        langid = (short)int.Parse(strValueNameArray[nR], NumberStyles.HexNumber);
                        internalKeyboardLayoutName = strValueNameArray[nR + 1];
                        break;
                    }
                }
            }

            // If the list of layouts doesn't have any match except English(US), 
            // we pick English(US) forcibly.
            if (!success)
            {
                for (nR = 4; nR < strValueNameArray.Length; nR += 2)
                {
                    if (int.Parse(strValueNameArray[nR], NumberStyles.HexNumber) == 0x0409)
                    {
                        success = true;
                        // In this last resort the requested LCID is kept as the langid, paired
                        // with the English(US) layout, rather than 0x0409 being returned as the
                        // langid.
                        langid = (short)language.LCID;
                        internalKeyboardLayoutName = strValueNameArray[nR + 1];
                        break;
                    }
                }
            }

            // Returns false only when no langid field from index 4 onward parses to a match in any
            // of the three passes; this includes the case where the section or key is missing and
            // the returned string is empty.
            return success;
        }

        /// <summary>
        /// Determines whether the current text service of the window that has focus is TSF or not.
        /// </summary>
        /// <param name="uiObject">A UI object of the window.</param>
        /// <returns>Returns true if the current TSF layout is TSF, otherwise false.</returns>
        [CLSCompliant(false)]
        public static bool IsTsfTextService(UIObject uiObject)
        {
            if (uiObject == null)
            {
                throw new KeyboardLayoutException(
                    "UIObject cannot be null.");
            }

            IntPtr hwnd = HwndFromUIObject(uiObject);
            if (hwnd == IntPtr.Zero)
            {
                throw new KeyboardLayoutException(
                    "Failed to get the information of the current keyboard layout.");
            }

            bool isTextService = false;
            if (!NativeMethods.IaIsCurrentKeyboardTsfTextService(hwnd, out isTextService))
            {
                throw new KeyboardLayoutException(
                    "Failed to get the information of the current keyboard layout.");
            }

            return isTextService;
        }

        /// <summary>
        /// Determines whether the input method of current layout is IMM32 IME or not.
        /// </summary>
        /// <param name="uiObject">A UI object of the window.</param>
        /// <returns>Returns true if the current input method is IMM32 IME, otherwise false.</returns>
        [CLSCompliant(false)]
        public static bool IsImm32Ime(UIObject uiObject)
        {
            if (uiObject == null)
            {
                throw new KeyboardLayoutException(
                    "UIObject cannot be null.");
            }

            IntPtr hwnd = HwndFromUIObject(uiObject);

            if (hwnd == IntPtr.Zero)
            {
                throw new KeyboardLayoutException(
                    "Failed to get the information of the current keyboard layout.");
            }

            IntPtr hkl = NativeMethods.IaGetKeyboardLayout(hwnd);

            if (hkl == IntPtr.Zero)
            {
                throw new KeyboardLayoutException(
                    "Failed to get the information of the current keyboard layout.");
            }

            // The top nibble of an HKL equal to 0xE marks a layout backed by an IMM32 IME; any
            // other HKL is a plain keyboard layout, so the TSF check is skipped and false is
            // returned at once. Example: 0xE0010411 passes this test, while 0x04090409 returns
            // false.
            if (((int)hkl & 0xF0000000L) != 0xE0000000L)
            {
                return false;
            }

            bool isTextService = false;
            if (!NativeMethods.IaIsCurrentKeyboardTsfTextService(hwnd, out isTextService))
            {
                throw new KeyboardLayoutException(
                    "Failed to get the information of the current keyboard layout.");
            }

            // An 0xE HKL counts as an IMM32 IME only while no TSF text service is current for the
            // window, so the TSF answer is inverted here.
            return !isTextService;
        }

        /// <summary>
        /// Gets a InputLanguage by specifying CultureInfo.
        /// </summary>
        /// <param name="cultureInfo">A CultureInfo object of InputLanguage.</param>
        /// <returns>An InputLanguage object corresponding to the CultureInfo.</returns>
        private static InputLanguage GetInputLanguage(CultureInfo cultureInfo)
        {
            foreach (InputLanguage inputLanguage in InputLanguage.InstalledInputLanguages)
            {
                // Only the low 16 bits of each LCID are compared, so sort-order variants of the
                // same language match. The first installed language that matches is returned.
                if ((cultureInfo.LCID & 0xffff) == (inputLanguage.Culture.LCID & 0xffff))
                {
                    return inputLanguage;
                }
            }
            return null;
        }

        private static InputLanguage GetInputLanguage(IntPtr hkl)
        {
            foreach (InputLanguage inputLanguage in InputLanguage.InstalledInputLanguages)
            {
                // The HKL is also compared with the culture's KeyboardLayoutId, so a bare language
                // id such as 0x0409 matches as well as the full handle.
                if (hkl == inputLanguage.Handle || hkl == (IntPtr)inputLanguage.Culture.KeyboardLayoutId)
                {
                    return inputLanguage;
                }
            }
            return null;
        }

        private static InputLanguage GetInputLanguage(string name)
        {
            foreach (InputLanguage inputLanguage in InputLanguage.InstalledInputLanguages)
            {
                if (0 == string.Compare(name, inputLanguage.LayoutName, true, CultureInfo.InvariantCulture))
                {
                    // Names are compared case-insensitively against LayoutName with the invariant
                    // culture.
                    return inputLanguage;
                }
            }

            // If no installed language has a matching LayoutName, the name is looked up in the
            // registry layout text. It then matches installed languages that report "Unknown
            // layout", comparing their culture's layout id written as eight hex digits.
            int index = KeyboardLayout.AllLayouts.Find(name);

            if (index >= 0)
            {
                string internalKeyboardLayoutNameTarget =
                    KeyboardLayout.AllLayouts[index].InternalKeyboardLayoutName;

                foreach (InputLanguage inputLanguage in InputLanguage.InstalledInputLanguages)
                {
                    if (0 == string.Compare(inputLanguage.LayoutName, "Unknown layout", true, CultureInfo.InvariantCulture))
                    {
                        string internalKeyboardLayoutName =
                            string.Format("{0:x8}", inputLanguage.Culture.KeyboardLayoutId);

                        if (0 == string.Compare(internalKeyboardLayoutNameTarget,
                            internalKeyboardLayoutName, true, CultureInfo.InvariantCulture))
                        {
                            return inputLanguage;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a InputLanguage by specifying KeyboardLayoutItem.
        /// </summary>
        /// <param name="keyboardLayoutItem">A KeyboardLayoutItem object of layout.</param>
        /// <returns>An InputLanguage object corresponding to the KeyboardLayoutItem.</returns>
        private static InputLanguage GetInputLanguage(KeyboardLayoutItem keyboardLayoutItem)
        {
            foreach (InputLanguage inputLanguage in InputLanguage.InstalledInputLanguages)
            {
                KeyboardLayoutItem installedItem = KeyboardLayoutItem.FromInputLanguage(inputLanguage);

                if (keyboardLayoutItem.Equals(installedItem))
                {
                    return inputLanguage;
                }
            }
            return null;
        }

        private static IntPtr HwndFromUIObject(UIObject uiObject)
        {
            // NativeWindowHandleProperty is boxed as an int and is 0 for elements with no window
            // handle. Callers treat IntPtr.Zero as failure.
            return new IntPtr(
                (int)uiObject
                    .AutomationElement
                    .GetCurrentPropertyValue(
                        AutomationElement.NativeWindowHandleProperty
                            ));
        }
        private static KeyboardLayoutItemCollection allLayouts;
    }

    /// <summary>
    /// An ArrayList utility class for KeyboardLayoutItemCollection.
    /// </summary>
    public class KeyboardLayoutItemCollection
    {
        /// <summary>
        /// A constructor for KeyboardLayoutItemCollection class.
        /// </summary>
        internal KeyboardLayoutItemCollection()
        {
            keyboardLayoutItems =
                new ArrayList();
            // A new ArrayList is never null, so this throw never happens.
            if (keyboardLayoutItems == null)
            {
                throw new KeyboardLayoutException(
                    "Failed to instantiate ArrayList object.");
            }
        }

        /// <summary>
        /// Gets the number of entries of the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return keyboardLayoutItems.Count;
            }
        }

        /// <summary>
        /// Gets the index spcified KeyboardLayoutItem object.
        /// </summary>
        public KeyboardLayoutItem this[int index]
        {
            get
            {
                // This check throws ArgumentOutOfRangeException before the ArrayList would. Note
                // that the message string ends up as the parameter name.
                if (index < 0 || keyboardLayoutItems.Count <= index)
                {
                    throw new ArgumentOutOfRangeException(
                        "The index is out of range.");
                }
                return (KeyboardLayoutItem)keyboardLayoutItems[index];
            }
        }

        /// <summary>
        /// Find a KeyboardLayout item by specifiying CultureInfo object.
        /// </summary>
        /// <param name="cultureInfo">A CultureInfo object of InputLanguage.</param>
        /// <returns>Returns the index of the keyboard layout found. Returns -1 if not found.</returns>
        public int Find(CultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                throw new ArgumentNullException(
                    "CultureInfo cannot be null.");
            }

            for (int i = 0; i < keyboardLayoutItems.Count; i++)
            {
               KeyboardLayoutItem keyboardLayoutItem = (KeyboardLayoutItem)keyboardLayoutItems[i];
                // Find returns the first item whose 16-bit language id matches, so later layouts
                // of the same language cannot be reached through this overload.
                if ((keyboardLayoutItem.CultureInfo.LCID & 0xffff) == (cultureInfo.LCID & 0xffff))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Find a KeyboardLayout item by specifiying keyboard name.
        /// </summary>
        /// <param name="name">A string name of InputLanguage.</param>
        /// <returns>Returns the index of the keyboard layout found. Returns -1 if not found.</returns>
        public int Find(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(
                    "Name cannot be null.");
            }

            for (int i = 0; i < keyboardLayoutItems.Count; i++)
            {
                KeyboardLayoutItem keyboardLayoutItem = (KeyboardLayoutItem)keyboardLayoutItems[i];
                if (0 == string.Compare(keyboardLayoutItem.Name, name, true, CultureInfo.InvariantCulture))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Find a KeyboardLayout item by specifiying hkl.
        /// </summary>
        /// <param name="hkl">An IntPtr of HKL locale id.</param>
        /// <returns>Returns the index of the keyboard layout found. Returns -1 if not found.</returns>
        public int Find(IntPtr hkl)
        {
            for (int i = 0; i < keyboardLayoutItems.Count; i++)
            {
                KeyboardLayoutItem keyboardLayoutItem = (KeyboardLayoutItem)keyboardLayoutItems[i];
                if (keyboardLayoutItem.HKL == hkl)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Adds a KeyboardLayoutItem object to the end of the KeyboardLayoutItemCollection.
        /// </summary>
        /// <param name="keyboardLayoutItem">A KeyboardLayoutItem object to add.</param>
        internal void Add(KeyboardLayoutItem keyboardLayoutItem)
        {
            keyboardLayoutItems.Add(keyboardLayoutItem);
        }

        /// <summary>
        /// An ArrayList object for KeyboardLayoutCollection class.
        /// </summary>
        protected ArrayList keyboardLayoutItems;
    }
}
