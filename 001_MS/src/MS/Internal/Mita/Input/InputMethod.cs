/*
 * Drives an input method editor on the window behind one UI Automation element. Most operations go
 * through one of two back ends, chosen by the behavior field: native helper calls and simulated
 * keys in RegularProgrammatic mode, or the ImeSharedInterface service in DirectDrive mode. With
 * Empty, most of them throw. The window handle is read fresh from the element on each use.
 * ImeLookup maps MicrosoftIme values to TSF class IDs and profile GUIDs, so Activate can find and
 * switch to an enabled keyboard profile. DirectDrive needs Activate to initialise the shared
 * interface first, and the status that step leaves then locks Behavior and decides finalizer
 * cleanup.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using ImeAutoInternal;
using MS.Internal.Mita.Foundation;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace MS.Internal.Mita.Input
{
    /// <summary>
    /// Public API class for Input Method Editor (IME) automation for OS and the Microsoft IMEs.
    /// </summary>
    public class InputMethod
    {
        /// <summary>
        /// Selects the back end for each behavior-aware member. Every constructor sets
        /// RegularProgrammatic before it calls Activate, so activation during construction always
        /// takes the keyboard-profile path. Switching to DirectDrive has to happen afterwards
        /// through the Behavior property, followed by another Activate.
        /// </summary>
        internal ExecutionBehavior behavior;
        /// <summary>
        /// The IME for which the shared interface was last initialised successfully.
        /// initializeImeSharedInterface compares against it to skip a repeat initialisation. It
        /// stays MicrosoftIme.Null until the first success, and a failed attempt does not change
        /// it.
        /// </summary>
        internal MicrosoftIme currentMsImeForImeSharedInterfaceService;
        /// <summary>
        /// Result of the latest shared-interface initialisation. Any value other than
        /// NotInitialized locks Behavior against change, and only InitializeSuccess makes the
        /// finalizer uninitialise. While Behavior is RegularProgrammatic it stays NotInitialized,
        /// because only the DirectDrive branch of Activate initialises.
        /// </summary>
        internal ImeSharedInterfaceInitializeStatus initStatusForImeSharedInterface;

        /// <summary>
        /// The element whose native window receives every IME request. Every constructor rejects
        /// null, so Hwnd and the UIObject property normally resolve through this element rather
        /// than through the current focus.
        /// </summary>
        UIObject uiObject;
        /// <summary>
        /// Created on the first read of the Composition property and reused afterwards. Members
        /// that change IME state invalidate it only when it already exists.
        /// </summary>
        Composition composition;

        /// <summary>
        /// Constructor taking an instance of UIObject.
        /// </summary>
        /// <param name="uiObject">An instance of UIObject to be associated with IME automation.</param>
        [CLSCompliant(false)]
        public InputMethod(UIObject uiObject)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException("uiObject");
            }
            // Nothing is activated here: the window keeps its current keyboard, behavior starts as
            // RegularProgrammatic and the shared interface is marked not initialised.
            this.uiObject = uiObject;
            this.composition = null;
            this.behavior = ExecutionBehavior.RegularProgrammatic;
            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.NotInitialized;
            this.currentMsImeForImeSharedInterfaceService = MicrosoftIme.Null;
        }

        /// <summary>
        /// Constructor taking an instance of UIObject and an instance of MicrosoftIme enumeration.
        /// </summary>
        /// <param name="uiObject">An instance of UIObject to be associated with IME automation.</param>
        /// <param name="msIme">Microsoft IME to be activated.</param>
        [CLSCompliant(false)]
        public InputMethod(UIObject uiObject, MicrosoftIme msIme)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException("uiObject");
            }
            // MicrosoftIme.Null is rejected before any field is set, so a construction that fails
            // this check never touches the IME.
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }
            this.uiObject = uiObject;
            this.composition = null;
            this.behavior = ExecutionBehavior.RegularProgrammatic;
            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.NotInitialized;
            this.currentMsImeForImeSharedInterfaceService = MicrosoftIme.Null;
            // Activate dispatches on behavior, which is why the fields above must be assigned
            // first. Here it always takes the RegularProgrammatic path and throws
            // ApplicationException if no enabled TSF profile matches msIme.
            this.Activate(msIme);
        }

        /// <summary>
        /// Constructor taking an instance of UIObject, an instance of MicrosoftIme,
        /// and an IME ON status.
        /// </summary>
        /// <param name="uiObject">An instance of UIObject to be associated with IME automation.</param>
        /// <param name="msIme">Microsoft IME to be activated.</param>
        /// <param name="imeOn">Desired IME ON status.
        /// true = IME ON (Kanji characters on Japanese raw and Full Shape, in alphas, etc.)
        /// false = IME OFF (half-width only, etc.).</param>
        [CLSCompliant(false)]
        public InputMethod(UIObject uiObject, MicrosoftIme msIme, bool imeOn)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException("uiObject");
            }
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }
            this.uiObject = uiObject;
            this.composition = null;
            this.behavior = ExecutionBehavior.RegularProgrammatic;
            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.NotInitialized;
            this.currentMsImeForImeSharedInterfaceService = MicrosoftIme.Null;
            this.Activate(msIme);
            // The ON status is applied only after activation, so it goes to the IME just selected
            // rather than to the one that was active before.
            this.ImeOn = imeOn;
        }

        /// <summary>
        /// Constructor taking an instance of UIObject, an instance of MicrosoftIme,
        /// an IME ON status, and an instance of ImeConversionMode enumeration.
        /// </summary>
        /// <param name="uiObject">An instance of UIObject to be associated with IME automation.</param>
        /// <param name="msIme">Microsoft IME to be activated.</param>
        /// <param name="imeOn">Desired IME ON status.
        /// true = IME ON (Kanji characters on Japanese raw and Full Shape, in alphas, etc.)
        /// false = IME OFF (half-width only, etc.).</param>
        /// <param name="convMode">Desired IME conversion mode.</param>
        [CLSCompliant(false)]
        public InputMethod(UIObject uiObject, MicrosoftIme msIme, bool imeOn, ImeConversionMode convMode)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException("uiObject");
            }
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }
            this.uiObject = uiObject;
            this.composition = null;
            this.behavior = ExecutionBehavior.RegularProgrammatic;
            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.NotInitialized;
            this.currentMsImeForImeSharedInterfaceService = MicrosoftIme.Null;
            this.Activate(msIme);
            this.ImeOn = imeOn;
            // The conversion mode follows the ON status. Its numeric value is passed to the IME
            // unchanged, so its meaning depends on the IME just activated.
            this.ImeConversionMode = convMode;
        }

        /// <summary>
        /// Constructor taking an instance of UIObject, an instance of MicrosoftIme, an IME ON status,
        /// an instance of ImeConversionMode enumeration, and an instance of ImeSentenceMode enumeration.
        /// </summary>
        /// <param name="uiObject">An instance of UIObject to be associated with IME automation.</param>
        /// <param name="msIme">Microsoft IME to be activated.</param>
        /// <param name="imeOn">Desired IME ON status.
        /// true = IME ON (Kanji characters on Japanese raw and Full Shape, in alphas, etc.)
        /// false = IME OFF (half-width only, etc.).</param>
        /// <param name="convMode">Desired IME conversion mode.</param>
        /// <param name="sentMode">Desired IME sentence mode.</param>
        [CLSCompliant(false)]
        public InputMethod(UIObject uiObject, MicrosoftIme msIme, bool imeOn, ImeConversionMode convMode, ImeSentenceMode sentMode)
        {
            if (uiObject == null)
            {
                throw new ArgumentNullException("uiObject");
            }
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }
            this.uiObject = uiObject;
            this.composition = null;
            this.behavior = ExecutionBehavior.RegularProgrammatic;
            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.NotInitialized;
            this.currentMsImeForImeSharedInterfaceService = MicrosoftIme.Null;
            this.Activate(msIme);
            this.ImeOn = imeOn;
            this.ImeConversionMode = convMode;
            // Sentence mode is applied last. Each earlier step throws ApplicationException on
            // failure, which stops construction with only the settings before it applied.
            this.ImeSentenceMode = sentMode;
        }

        /// <summary>
        /// InputMethod destructor.
        /// </summary>
        ~InputMethod()
        {
            // The shared interface is torn down only after a successful initialisation in
            // DirectDrive. Hwnd is read here during finalisation through UI Automation; when the
            // element has gone there is nothing left to tear down.
            if (this.behavior == ExecutionBehavior.DirectDrive &&
                this.initStatusForImeSharedInterface == ImeSharedInterfaceInitializeStatus.InitializeSuccess)
            {
                try
                {
                    ImeSharedInterface.InterfaceService.IsiUninitialize(this.Hwnd);
                }
                catch (ElementNotAvailableException)
                {
                }
                this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.NotInitialized;
            }
        }

        #region static methods and properties

        /// <summary>
        /// Retrieves an instance of this class with an associated UIObject that currently has the input focus.
        /// </summary>
        public static InputMethod Current
        {
            // Returns null when no element has focus. Otherwise each read builds a new InputMethod
            // bound to the focused element, with fresh RegularProgrammatic state and no change to
            // the active IME.
            get
            {
                InputMethod inputMethod = null;
                if (UIObject.Focused != null)
                {
                    inputMethod = new InputMethod(UIObject.Focused);
                }
                return inputMethod;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets execution behavior of Mita automation code.
        /// </summary>
        /// <remarks>
        /// By specifying ExecutionBehavior.DirectDrive, InputMethod and Composition
        /// extensibility IME internal methods (ImeSharedInterface) in the OS are to be called.
        /// On the other hand, by specifying ExecutionBehavior.RegularProgrammatic,
        /// InputMethod.SendKeys() method and thread input simulation will be used.
        /// Although thread input simulation with SendInput() in native Microsoft Win32 API is more desireble,
        /// but not all IMEs might be affected by this automation. For example, English Microsoft IME does not
        /// understand thread input simulation but understands SendInput().
        /// </remarks>
        public ExecutionBehavior Behavior
        {
            get
            {
                return this.behavior;
            }
            set
            {
                // After an initialisation attempt in DirectDrive (success, failure or
                // NotSupported), any change to a different value throws, while assigning the
                // current value again is allowed. In RegularProgrammatic the status stays
                // NotInitialized, so switching to DirectDrive is accepted. Example: after a failed
                // Activate in DirectDrive, setting RegularProgrammatic throws
                // NotImplementedException.
                if (this.initStatusForImeSharedInterface != ImeSharedInterfaceInitializeStatus.NotInitialized &&
                    value != this.behavior)
                {
                    throw new System.NotImplementedException(
                        "You tried to change Behavior property after it has once " +
                        "been initialized to ExecutionBehavior.DirectDrive. " +
                        "This operation is not yet supported.");
                }
                this.behavior = value;
            }
        }

        /// <summary>
        /// Retrieves an instance of UIObject associated with this IME automation.
        /// </summary>
        [CLSCompliant(false)]
        public UIObject UIObject
        {
            get
            {
                // Returns the bound element. UIObject.Focused is consulted only when the field is
                // null, which no constructor allows.
                if (uiObject != null)
                {
                    return uiObject;
                }
                return UIObject.Focused;
            }
        }

        /// <summary>
        /// Retrieves or sets an ON/OFF status of IME.
        /// true = IME ON (Kanji characters on Japanese raw and Full Shape, in alphas, etc.)
        /// false = IME OFF (half-width only, etc.)
        /// </summary>
        public bool ImeOn
        {
            get
            {
                // Starts as false, so a behavior value that matches none of the branches below
                // returns false without asking the IME.
                bool imeOn = false;
                // The three branches are separate ifs on one value, so at most one of them runs.
                // Most mode-dependent members in this class follow the same pattern.
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    // Native helpers report success as a bool and deliver the state through the
                    // out parameter. A false result becomes an ApplicationException naming the
                    // helper, which is how failed native or shared-interface calls are reported
                    // across this class.
                    if (!ImeAutoInternal.NativeMethods.IaGetImeOnOff(Hwnd, out imeOn))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaGetImeOnOff()");
                    }
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    if (!ImeSharedInterface.InterfaceService.IsiGetImeOnOff(Hwnd, out imeOn))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiGetImeOnOff()");
                    }
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
                return imeOn;
            }
            set
            {
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    // In RegularProgrammatic, IaWaitForInputIdle is called on the window before
                    // the ON status is written. The DirectDrive branch makes no such call.
                    ImeAutoInternal.NativeMethods.IaWaitForInputIdle(this.Hwnd);

                    if (!ImeAutoInternal.NativeMethods.IaSetImeOnOff(Hwnd, value))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaSetImeOnOff()");
                    }
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    // Nothing here checks the initialisation status. Activate in DirectDrive is
                    // the code that initialises the shared interface for this window.
                    if (!ImeSharedInterface.InterfaceService.IsiSetImeOnOff(Hwnd, value))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiSetImeOnOff()");
                    }
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
            }
        }

        /// <summary>
        /// Tests whether or not the current keyboard is connected to TSF text service.
        /// </summary>
        public bool IsTsfTextService
        {
            get
            {
                // Reads the window's current keyboard profile and reports its fTextService flag.
                // This property ignores Behavior and always uses the native helper.
                ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE profile;
                profile = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE();
                if (ImeAutoInternal.NativeMethods.IaGetCurrentKeyboardProfile(this.Hwnd, out profile))
                {
                    return profile.fTextService;
                }
                else
                {
                    throw new System.ApplicationException("Failed on NativeMethods.IaGetCurrentKeyboardProfile()");
                }
            }
        }

        /// <summary>
        /// Tests whether or not the current keyboard is connected to IMM32 IME.
        /// </summary>
        public bool IsImm32Ime
        {
            get
            {
                ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE profile;
                profile = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE();
                if (ImeAutoInternal.NativeMethods.IaGetCurrentKeyboardProfile(this.Hwnd, out profile))
                {
                    // A TSF text service is reported as not IMM32, even if its layout handle would
                    // pass the bit test below.
                    if (profile.fTextService)
                    {
                        return false;
                    }
                    // Only the top four bits of the layout handle are compared. Example:
                    // 0xE0010411 & 0xF0000000 gives 0xE0000000, so the result is true; 0x04090409
                    // gives 0, so it is false. StartCorrection applies the same test.
                    if ((profile.hkl.ToInt32() & unchecked((int)0xf0000000)) == unchecked((int)0xe0000000))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    throw new System.ApplicationException("Failed on NativeMethods.IaGetCurrentKeyboardProfile()");
                }
            }
        }

        /// <summary>
        /// Retrieves an instance of Composition class representing the current string under composition in IME.
        /// </summary>
        public Composition Composition
        {
            get
            {
                // Created on first access only; the same object is returned on every later read
                // for this InputMethod.
                if (composition == null)
                {
                    composition = new Composition(this);
                }
                return composition;
            }
        }

        /// <summary>
        /// Retrieves an instance of InputTextRange class representing the current string selected in the raw string in IME.
        /// Always returns null.
        /// </summary>
        public InputTextRange SelectedTextRange
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets or sets IME conversion mode.
        /// </summary>
        /// <remarks>
        /// Because the conversion mode is used to differenciate languages of MS IMEs for different languages,
        /// set/get accesses have to be used very carefully.
        /// Value for the conversion mode from this property has to be used carefully.
        /// Because this method returns only the ORed normalized mode 'as is', value such as ImeConversionMode.Native
        /// might not be something that expected, e.g. Japanese raw string input mode.
        /// For instance, for Chinese Simplified MSPIME, value of ImeConversionMode.Native specifies
        /// Pinyin input mode, not the Native text mode.
        /// E.g. in MSPIME network to open CHS.asp.htm for Simplified Chinese IME
        /// "gne" returned value will be ImeConversionMode.PinyinInput | ImeConversionMode.Alphanumeric
        /// while "gne2" returned value will be ImeConversionMode.Native | ImeConversionMode.Alphanumeric.
        /// </remarks>
        public ImeConversionMode ImeConversionMode
        {
            get
            {
                // The starting value matters only for a behavior outside the three handled cases,
                // which returns Alphanumeric unchanged.
                ImeConversionMode convMode = ImeConversionMode.Alphanumeric;
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    int imeConvMode = 0;
                    if (ImeAutoInternal.NativeMethods.IaGetImeConversionMode(Hwnd, out imeConvMode))
                    {
                        // The raw bit mask is cast straight to the enum. Combined flags therefore
                        // come back ORed, as the remarks describe, and bits with no named member
                        // are kept.
                        convMode = (ImeConversionMode)imeConvMode;
                    }
                    else
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaGetImeConversionMode()");
                    }
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    // The initial value is overwritten through the out parameter; a failed call
                    // throws before the value could be used.
                    ImeSharedInterface.InterfaceService.IsiImeConversionMode convmode = ImeSharedInterface.InterfaceService.IsiImeConversionMode.Native;
                    if (!ImeSharedInterface.InterfaceService.IsiGetImeConversionMode(this.Hwnd, out convmode))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiGetImeConversionMode()");
                    }
                    // DirectDrive returns from inside its branch. The cast keeps the numeric
                    // value, so IsiImeConversionMode and ImeConversionMode must use the same bit
                    // values for the result to mean the same thing.
                    return (ImeConversionMode)convmode;
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
                return convMode;
            }
            set
            {
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    // The enum's integer value is passed as is, so a combination of flags is
                    // written as one mask.
                    if (!ImeAutoInternal.NativeMethods.IaSetImeConversionMode(Hwnd, (int)value))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaSetImeConversionMode()");
                    }
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    // The same numeric-value rule applies in reverse: the ImeConversionMode bits
                    // are reinterpreted as an IsiImeConversionMode without any translation table.
                    if (!ImeSharedInterface.InterfaceService.IsiSetImeConversionMode(this.Hwnd, (ImeSharedInterface.InterfaceService.IsiImeConversionMode)value))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiSetImeConversionMode()");
                    }
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
            }
        }

        /// <summary>
        /// Gets or sets IME sentence mode.
        /// </summary>
        /// <remarks>
        /// Because the conversion mode is used to differenciate languages of MS IMEs for different languages,
        /// set/get accesses have to be used very carefully.
        /// Value for the sentence mode from this property has to be used carefully.
        /// Because this method returns only the ORed normalized mode 'as is', value such as ImeSentenceMode.None
        /// will be marked as a half because the same bit is shared with several other sentence modes, e.g.,
        /// a bit for ImeSentenceMode.None in Korean IME specifies disable Syllable prediction while
        /// a bit for ImeSentenceMode.None in Traditional Chinese Microsoft IME enables direct input.
        /// </remarks>
        public ImeSentenceMode ImeSentenceMode
        {
            get
            {
                // Returned unchanged only for a behavior outside the three handled cases.
                ImeSentenceMode sentenceMode = ImeSentenceMode.None;
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    int imeSentenceMode = 0;
                    if (ImeAutoInternal.NativeMethods.IaGetImeSentenceMode(Hwnd, out imeSentenceMode))
                    {
                        // The raw mask is cast directly, so shared bits keep the ambiguity
                        // described in the remarks.
                        sentenceMode = (ImeSentenceMode)imeSentenceMode;
                    }
                    else
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaGetImeSentenceMode()");
                    }
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    ImeSharedInterface.InterfaceService.IsiImeSentenceMode senmode = ImeSharedInterface.InterfaceService.IsiImeSentenceMode.PhrasePrediction;
                    if (!ImeSharedInterface.InterfaceService.IsiGetImeSentenceMode(this.Hwnd, out senmode))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiGetImeSentenceMode()");
                    }
                    // DirectDrive returns here after a numeric cast from IsiImeSentenceMode, so
                    // both enums must agree bit for bit.
                    return (ImeSentenceMode)senmode;
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
                return sentenceMode;
            }
            set
            {
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    // Written as a plain integer mask; the DirectDrive branch below casts the same
                    // value to the shared-interface enum.
                    if (!ImeAutoInternal.NativeMethods.IaSetImeSentenceMode(Hwnd, (int)value))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaSetImeSentenceMode()");
                    }
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    if (!ImeSharedInterface.InterfaceService.IsiSetImeSentenceMode(this.Hwnd, (ImeSharedInterface.InterfaceService.IsiImeSentenceMode)value))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiSetImeSentenceMode()");
                    }
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
            }
        }

        /// <summary>
        /// Gets an instance of ImeUserDictionary class for accessing IME user dictionary.
        /// </summary>
        public ImeUserDictionary ImeUserDictionary
        {
            get
            {
                // Each read builds a new ImeUserDictionary bound to the element; nothing is cached
                // between reads.
                ImeUserDictionary imeUserDictionary = new ImeUserDictionary(this.uiObject);
                if (imeUserDictionary == null)
                {
                    throw new System.ApplicationException("Failed to instantiate ImeUserDictionary");
                }
                else
                {
                    return imeUserDictionary;
                }
            }
        }

        /// <summary>
        /// Gets or sets InputPlatform instance.
        /// </summary>
        /// <remarks>
        /// Set access is supported only in DirectDrive behavior mode.
        /// In other behavior modes, set access will cause an exception.
        /// </remarks>
        public InputPlatform InputPlatform
        {
            get
            {
                // RegularProgrammatic classifies the platform from two native probes and a
                // registry value, checking the most specific case first: native TSF, then TSF,
                // then IMM through LoadIMM, and otherwise User32Only. Example: fTextServiceNative
                // false and fTextService true give ExtendedTsfService without reading the
                // registry.
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    bool fTextService = false;
                    bool fTextServiceNative = false;
                    if (!ImeAutoInternal.NativeMethods.IaIsTsfInput(Hwnd, out fTextService))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaIsTsfInput()");
                    }
                    if (!ImeAutoInternal.NativeMethods.IaIsTsfNativeInput(Hwnd, out fTextServiceNative))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaIsTsfNativeInput()");
                    }
                    if (fTextServiceNative)
                    {
                        return InputPlatform.TextServicesFramework;
                    }
                    if (fTextService)
                    {
                        return InputPlatform.ExtendedTsfService;
                    }
                    // See HKEY_LOCALMACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\IMM\LoadIMM
                    Microsoft.Win32.RegistryKey subKey =
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\IMM");
                    // A missing IMM key, a missing LoadIMM value or a value of zero all fall
                    // through to User32Only. The value is read before the key is closed and tested
                    // afterwards.
                    if (subKey != null)
                    {
                        object regValueObject = subKey.GetValue("LoadIMM");
                        subKey.Close();
                        // The value is unboxed directly as int, so a registry value of another
                        // type raises InvalidCastException rather than being treated as absent.
                        if (regValueObject != null && (int)regValueObject != 0)
                        {
                            return InputPlatform.InputMethodManager;
                        }
                    }
                    return InputPlatform.User32Only;
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    // DirectDrive asks the shared interface for the client type and translates it
                    // one to one. A client type outside the five listed cases leaves inputPlatform
                    // at Other.
                    ImeSharedInterface.InterfaceService.IsiImeClientType clientType = ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_OTHER;
                    InputPlatform inputPlatform = InputPlatform.Other;
                    if (!ImeSharedInterface.InterfaceService.IsiGetImeClientType(this.Hwnd, out clientType))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiGetImeClientType()");
                    }
                    switch (clientType)
                    {
                        case ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_TSF_NATIVE:
                            inputPlatform = InputPlatform.TextServicesFramework;
                            break;
                        case ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_TSF_TRANSITORY:
                            inputPlatform = InputPlatform.ExtendedTsfService;
                            break;
                        case ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_IMM_TRUEINLINE:
                            inputPlatform = InputPlatform.InputMethodManager;
                            break;
                        case ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_IMM_PSEUDO:
                            inputPlatform = InputPlatform.User32Only;
                            break;
                        case ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_OTHER:
                            inputPlatform = InputPlatform.Other;
                            break;
                    }
                    return inputPlatform;
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
                // Reached only for a behavior that matches none of the three branches.
                return InputPlatform.User32Only;
            }
            set
            {
                // Setting is refused in RegularProgrammatic, where the platform is only detected.
                // In DirectDrive the value is forwarded as a client type.
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    throw new System.InvalidOperationException("Set method of InputMethod.InputPlatform property is supported only in DirectDrive mode. In RegularProgrammatic mode, this property is read-only.");
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    ImeSharedInterface.InterfaceService.IsiImeClientType clientType = ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_OTHER;
                    // This chain is the inverse of the getter's switch. A value outside the five
                    // listed platforms is sent as EAIME_CLIENT_OTHER.
                    if (value == InputPlatform.TextServicesFramework)
                    {
                        clientType = ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_TSF_NATIVE;
                    }
                    else if (value == InputPlatform.ExtendedTsfService)
                    {
                        clientType = ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_TSF_TRANSITORY;
                    }
                    else if (value == InputPlatform.InputMethodManager)
                    {
                        clientType = ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_IMM_TRUEINLINE;
                    }
                    else if (value == InputPlatform.User32Only)
                    {
                        clientType = ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_IMM_PSEUDO;
                    }
                    else if (value == InputPlatform.Other)
                    {
                        clientType = ImeSharedInterface.InterfaceService.IsiImeClientType.EAIME_CLIENT_OTHER;
                    }
                    if (!ImeSharedInterface.InterfaceService.IsiSetImeClientType(Hwnd, clientType))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiGetImeClientType()");
                    }
                }
                if (this.behavior == ExecutionBehavior.Empty)
                {
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
                }
            }
        }

        /// <summary>
        /// Always returns false; set access has no effect.
        /// </summary>
        public bool DisableAutomaticFocusControl
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Activates a Microsoft IME.
        /// </summary>
        /// <param name="msIme">MicrosoftIme specification for keyboard language/layout selection.</param>
        public void Activate(MicrosoftIme msIme)
        {
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }

            if (this.behavior == ExecutionBehavior.RegularProgrammatic)
            {
                // IaWaitForInputIdle is called on the window before the profile switch. The second
                // call runs only when activation reports success.
                ImeAutoInternal.NativeMethods.IaWaitForInputIdle(this.Hwnd);

                ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE profile;
                // ImeLookup expands msIme into candidate TSF profiles and returns the first one
                // found among the enabled profiles. A false result means none of them is enabled
                // and becomes an ApplicationException here.
                if (ImeLookup.FindEnabledKeyboardProfile(msIme, out profile))
                {
                    if (ImeAutoInternal.NativeMethods.IaActivateKeyboardProfile(Hwnd, ref profile, true))
                    {
                        ImeAutoInternal.NativeMethods.IaWaitForInputIdle(this.Hwnd);
                    }
                    else
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaActivateKeyboardProfile()");
                    }
                }
                else
                {
                    throw new System.ApplicationException("Failed on FindEnabledKeyboardProfile()");
                }
            }
            if (this.behavior == ExecutionBehavior.DirectDrive)
            {
                // DirectDrive does not switch the keyboard profile itself. It initialises the
                // shared interface for msIme and, on success, sets the client type. An IME that
                // the initialiser has no case for, such as JapaneseDefaultIme, yields NotSupported
                // and throws here; that status then locks Behavior.
                if (this.initializeImeSharedInterface(this.Hwnd, msIme) == ImeSharedInterfaceInitializeStatus.InitializeSuccess)
                {
                    // The InputPlatform setter dispatches on behavior, which is DirectDrive at
                    // this point, so this becomes an IsiSetImeClientType call with
                    // EAIME_CLIENT_TSF_NATIVE.
                    this.InputPlatform = InputPlatform.TextServicesFramework;
                }
                else
                {
                    throw new System.ApplicationException("Failed on InterfaceService.IsiInitialize()");
                }
            }
            if (this.behavior == ExecutionBehavior.Empty)
            {
                throw new System.ApplicationException("Failed - Behavior property has an empty value.");
            }
        }

        /// <summary>
        /// Activates a Microsoft IME with a specified IME ON status.
        /// </summary>
        /// <param name="msIme">MicrosoftIme specification for keyboard language/layout selection.</param>
        /// <param name="imeOn">ON/OFF of IME.
        /// true = IME ON (Kanji characters on Japanese raw and Full Shape, in alphas, etc.)
        /// false = IME OFF (half-width only, etc.)</param>
        public void Activate(MicrosoftIme msIme, bool imeOn)
        {
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }
            // Activation comes first, so the ON status is applied to the IME just selected. If
            // activation throws, the ON status is left as it was.
            this.Activate(msIme);
            this.ImeOn = imeOn;
        }

        /// <summary>
        /// Activates a Microsoft IME with a specified IME ON status and a ImeConversionMode value.
        /// </summary>
        /// <param name="msIme">MicrosoftIme specification for keyboard language/layout selection.</param>
        /// <param name="imeOn">ON/OFF of IME.
        /// true = IME ON (Kanji characters on Japanese raw and Full Shape, in alphas, etc.)
        /// false = IME OFF (half-width only, etc.)</param>
        /// <param name="convMode">Conversion mode to be set.</param>
        public void Activate(MicrosoftIme msIme, bool imeOn, ImeConversionMode convMode)
        {
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }
            this.Activate(msIme);
            this.ImeOn = imeOn;
            // Settings are applied in a fixed order, ON status then conversion mode. A failure
            // stops the sequence and leaves the earlier settings in place.
            this.ImeConversionMode = convMode;
        }

        /// <summary>
        /// Activates a Microsoft IME with a specified IME ON status, a ImeConversionMode value, and a ImeSentenceMode value.
        /// </summary>
        /// <param name="msIme">MicrosoftIme specification for keyboard language/layout selection.</param>
        /// <param name="imeOn">ON/OFF of IME.
        /// true = IME ON (Kanji characters on Japanese raw and Full Shape, in alphas, etc.)
        /// false = IME OFF (half-width only, etc.)</param>
        /// <param name="convMode">Conversion mode to be set.</param>
        /// <param name="sentMode">Sentence mode to be set.</param>
        public void Activate(MicrosoftIme msIme, bool imeOn, ImeConversionMode convMode, ImeSentenceMode sentMode)
        {
            if (msIme == MicrosoftIme.Null)
            {
                throw new ArgumentOutOfRangeException("msIme", msIme, "Argument should not be MicrosoftIme.Null.");
            }
            this.Activate(msIme);
            this.ImeOn = imeOn;
            this.ImeConversionMode = convMode;
            // Sentence mode is applied last; any earlier failure throws before it is reached.
            this.ImeSentenceMode = sentMode;
        }

        /// <summary>
        /// Activates Microsoft IME referred to by a specified TSF profile GUID.
        /// </summary>
        /// <param name="guidTsfProfile">Profile GUID refering the target Microsoft IME.</param>
        public void Activate(Guid guidTsfProfile)
        {
            // The buffer holds at most 256 profiles, and fetched is the count the call reports.
            // Only entries below fetched are examined.
            ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[] profiles = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[256];
            int fetched;
            // This overload ignores Behavior and always uses the native profile helpers. It
            // searches only enabled profiles and matches on profile GUID alone, so the first
            // enabled entry with that GUID wins whatever its class ID.
            if (ImeAutoInternal.NativeMethods.IaGetEnabledKeyboardProfiles(0, profiles, 256, out fetched))
            {
                int index;
                for (index = 0; index < fetched; index++)
                {
                    if (profiles[index].guidProfile == guidTsfProfile)
                    {
                        // The array element is passed by reference to the native call. On success
                        // the loop breaks with index still below fetched, which the check after
                        // the loop relies on.
                        if (ImeAutoInternal.NativeMethods.IaActivateKeyboardProfile(Hwnd, ref profiles[index], true))
                        {
                            break;
                        }
                        throw new System.ApplicationException("Failed on NativeMethods.IaActivateKeyboardProfile()");
                    }
                }
                // The loop ends with index equal to fetched only when no profile matched. A match
                // that fails to activate throws from inside the loop.
                if (index >= fetched)
                {
                    throw new System.ApplicationException(string.Format(CultureInfo.InvariantCulture, "Cannot find enabled keyboard profile for GUID {0}", guidTsfProfile));
                }
            }
            else
            {
                throw new System.ApplicationException("Failed on NativeMethods.IaGetEnabledKeyboardProfiles()");
            }
        }

        /// <summary>
        /// Activates Microsoft IME referred to by a specified TextService GUID and TSF profile GUID.
        /// </summary>
        /// <param name="clsidTextService">CLSID of text service for the target Microsoft IME.</param>
        /// <param name="guidTsfProfile">Profile GUID for the target Microsoft IME.</param>
        public void Activate(Guid clsidTextService, Guid guidTsfProfile)
        {
            ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[] profiles = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[256];
            int fetched;
            // Same search as the single-GUID overload, but both the text service class ID and the
            // profile GUID must match. The not-found message still names only the profile GUID.
            if (ImeAutoInternal.NativeMethods.IaGetEnabledKeyboardProfiles(0, profiles, 256, out fetched))
            {
                int index;
                for (index = 0; index < fetched; index++)
                {
                    if (profiles[index].clsid == clsidTextService &&
                        profiles[index].guidProfile == guidTsfProfile)
                    {
                        if (ImeAutoInternal.NativeMethods.IaActivateKeyboardProfile(Hwnd, ref profiles[index], true))
                        {
                            break;
                        }
                        throw new System.ApplicationException("Failed on NativeMethods.IaActivateKeyboardProfile()");
                    }
                }
                // As in the single-GUID overload, index reaches fetched only when no entry matched
                // both GUIDs; a match that failed to activate has already thrown.
                if (index >= fetched)
                {
                    throw new System.ApplicationException(string.Format(CultureInfo.InvariantCulture, "Cannot find enabled keyboard profile for GUID {0}", guidTsfProfile));
                }
            }
            else
            {
                throw new System.ApplicationException("Failed on NativeMethods.IaGetEnabledKeyboardProfiles()");
            }
        }

        /// <summary>
        /// Activates keyboard layout specified by a Win32 handle.
        /// Set access in this property is supported only for keyboard layout whose type is
        /// the same (in other words, TSF <--> IMM32) to the keyboard and will cause an exception
        /// if being tried across the keyboard types.
        /// </summary>
        /// <param name="hkl">hkl value</param>
        public void Activate(IntPtr hkl)
        {
            // The layout handle goes straight to the native helper, with no Behavior dispatch and
            // no profile lookup. A false result becomes ApplicationException.
            if (!ImeAutoInternal.NativeMethods.IaActivateKeyboardLayout(Hwnd, hkl))
            {
                throw new System.ApplicationException("Failed on NativeMethods.IaActivateKeyboardLayout().");
            }
        }

        /// <summary>
        /// Sends string data.
        /// </summary>
        public void SendKeys(string text)
        {
            // An existing Composition is invalidated before any keys go out, since the text under
            // composition is about to change. The field is tested instead of the getter, so no
            // Composition is created just for this.
            if (composition != null)
            {
                composition.Invalidate();
            }
            if (this.behavior == ExecutionBehavior.RegularProgrammatic)
            {
                // In RegularProgrammatic the keys go through the UIObject property, with an
                // IaWaitForInputIdle call on the window before and after.
                ImeAutoInternal.NativeMethods.IaWaitForInputIdle(Hwnd);
                UIObject.SendKeys(text);
                ImeAutoInternal.NativeMethods.IaWaitForInputIdle(Hwnd);
            }
            if (this.behavior == ExecutionBehavior.DirectDrive)
            {
                // DirectDrive hands the whole string to the shared interface in one call instead
                // of simulating keystrokes.
                if (!ImeSharedInterface.InterfaceService.IsiSendKeys(this.Hwnd, text))
                {
                    throw new System.ApplicationException("Failed on InterfaceService.IsiSendKeys()");
                }
            }
            if (this.behavior == ExecutionBehavior.Empty)
            {
                throw new System.ApplicationException("Failed - Behavior property has an empty value.");
            }
        }

        /// <summary>
        /// Sends string data with a specified keyboard send delay.
        /// </summary>
        public void SendKeys(string text, int delay)
        {
            // The global keyboard delay is changed for the duration of this call and then
            // restored, also when SendKeys throws.
            int savedDelay = Keyboard.Instance.SendKeysDelay;
            // Keyboard.Instance is static state, so any other code sending keys through it during
            // this call also runs with this delay.
            Keyboard.Instance.SendKeysDelay = delay;
            try
            {
                this.SendKeys(text);
            }
            finally
            {
                Keyboard.Instance.SendKeysDelay = savedDelay;
            }
        }

        /// <summary>
        /// Starts a conversion operation in IME.
        /// </summary>
        public void Convert()
        {
            // In RegularProgrammatic, Convert does exactly what StartCorrection does; only
            // DirectDrive has its own convert call.
            if (this.behavior == ExecutionBehavior.RegularProgrammatic)
            {
                this.StartCorrection();
            }
            if (this.behavior == ExecutionBehavior.DirectDrive)
            {
                if (!ImeSharedInterface.InterfaceService.IsiConvert(this.Hwnd))
                {
                    throw new System.ApplicationException("Failed on InterfaceService.IsiConvert()");
                }
            }
            if (this.behavior == ExecutionBehavior.Empty)
            {
                throw new System.ApplicationException("Failed - Behavior property has an empty value.");
            }
        }

        /// <summary>
        /// Starts a reconversion operation in IME.
        /// </summary>
        /// <remarks>
        /// This method provided for backward compatibility.
        /// All reconversion operations should be performed through StartCorrection() method.
        /// </remarks>
        public void Reconvert()
        {
            // Always goes through StartCorrection, whatever the Behavior, so even in DirectDrive
            // this uses the native helpers and simulated keys.
            this.StartCorrection();
        }

        /// <summary>
        /// Starts a reconversion operation in IME.
        /// </summary>
        /// <remarks>
        /// Although TSF API ITfFnrconversion::DoReconversion() makes system to perform
        /// Microsoft IME reconversion operation without any additional work, calling
        /// DoReconversion() seems cause sudden END of TSF text service during unit test run.
        /// As a workaround code for this issue, we use different technique - by sending "VK_CONVERT" key.
        /// </remarks>
        public void StartCorrection()
        {
            // Behavior is not consulted here; the keyboard profile picks the method. TSF text
            // services use IaStartCorrection. IMM32 IMEs use IMM reconversion when nothing is
            // being composed, or a simulated key while a composition is open. Any other keyboard
            // throws.
            ImeAutoInternal.NativeMethods.IaWaitForInputIdle(this.Hwnd);
            // An existing Composition is invalidated before the IsEmpty check below reads it.
            if (composition != null)
            {
                composition.Invalidate();
            }
            ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE profile = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE();
            if (ImeAutoInternal.NativeMethods.IaGetCurrentKeyboardProfile(this.Hwnd, out profile))
            {
                if (profile.fTextService)
                {
                    if (!ImeAutoInternal.NativeMethods.IaStartCorrection(this.Hwnd))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaStartCorrection().");
                    }
                }
                else if ((profile.hkl.ToInt32() & unchecked((int)0xf0000000)) == unchecked((int)0xe0000000))
                {
                    // Reading this.Composition here creates it if needed, so after this branch the
                    // null check at the end of the method always finds a Composition to
                    // invalidate.
                    if (this.Composition.IsEmpty)
                    {
                        if (!ImeAutoInternal.NativeMethods.IaStartImmReconversion(this.Hwnd))
                        {
                            throw new System.ApplicationException("Failed on NativeMethods.IaStartImmReconversion().");
                        }
                    }
                    else
                    {
                        // SendInputVk takes no window handle, so the method requires this window
                        // to hold the input focus. Otherwise it throws rather than sending the key
                        // to whichever window is focused.
                        if (this.Hwnd == ImeAutoInternal.NativeMethods.IaGetFocusedHwnd())
                        {
                            if (profile.langid != 0x0412) // any language other than Korean
                            {
                                // Each key is sent as a press followed by a release; only the key
                                // code differs between the two language branches.
                                ImeAutoInternal.NativeMethods.SendInputVk(0x1c, true); // VK_CONVERT
                                ImeAutoInternal.NativeMethods.SendInputVk(0x1c, false);
                            }
                            else // Korean IMEs are handled here.
                            {
                                ImeAutoInternal.NativeMethods.SendInputVk(0x19, true); // VK_KANJI
                                ImeAutoInternal.NativeMethods.SendInputVk(0x19, false);
                            }
                        }
                        else
                        {
                            throw new System.ApplicationException("To use this method for IMM32 IME when composition is going on, InputMethod's associated UIObject should have input focus.");
                        }
                    }
                }
                else
                {
                    throw new System.ApplicationException("Current keyboard is neither TSF text service or IMM32 IME.  This method is not supported.");
                }
            }
            else
            {
                throw new System.ApplicationException("Failed on NativeMethods.IaGetCurrentKeyboardProfile().");
            }
            // Invalidated again after the request, since starting a correction changes what is
            // under composition.
            if (composition != null)
            {
                composition.Invalidate();
            }
        }

        /// <summary>
        /// Terminates composition and enters a finite string as is into the editor completely.
        /// </summary>
        /// <remarks>
        /// If the string under composition is empty, this method does nothing.
        /// </remarks>
        public void FinalizeComposition()
        {
            // Invalidation comes before the IsEmpty check so that emptiness is judged on current
            // state. For an empty composition, the method does nothing beyond these invalidations
            // and creating the Composition object.
            if (composition != null)
            {
                composition.Invalidate();
            }
            if (!this.Composition.IsEmpty)
            {
                // With Empty behavior neither branch below runs, so a non-empty composition is
                // left in place without an exception.
                if (this.behavior == ExecutionBehavior.RegularProgrammatic)
                {
                    if (!ImeAutoInternal.NativeMethods.IaTerminateComposition(Hwnd))
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaTerminateComposition()");
                    }
                    // Japanese Natural Input may terminate the composition without committing
                    // the string, so one more ENTER key is sent to commit it.
                    ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE profile;
                    profile = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE();
                    // The extra ENTER applies only when the current profile GUID matches a
                    // JapaneseMicrosoftNaturalInput entry in ImeLookup. If the profile cannot be
                    // read, the method throws even though the composition has already been
                    // terminated.
                    if (ImeAutoInternal.NativeMethods.IaGetCurrentKeyboardProfile(Hwnd, out profile))
                    {
                        if (ImeLookup.IsProfileGuidMicrosoftIme(profile.guidProfile, MicrosoftIme.JapaneseMicrosoftNaturalInput))
                        {
                            bool send_enter_key = false;
                            // When the caller runs on a different thread from the window, ENTER is
                            // sent only if the composition status still reports text (cchText
                            // above zero). A failed status query counts as no text. On the
                            // window's own thread the status is not queried and ENTER is always
                            // sent.
                            if (ImeAutoInternal.NativeMethods.GetCurrentThreadId() != ImeAutoInternal.NativeMethods.GetWindowThreadProcessId(Hwnd, IntPtr.Zero))
                            {
                                ImeAutoInternal.NativeMethods.IA_COMPOSITION comstr;
                                comstr = new ImeAutoInternal.NativeMethods.IA_COMPOSITION();
                                if (ImeAutoInternal.NativeMethods.IaGetCompositionStatus(Hwnd, out comstr))
                                {
                                    if (comstr.cchText > 0)
                                    {
                                        send_enter_key = true;
                                    }
                                }
                            }
                            else
                            {
                                send_enter_key = true;
                            }
                            if (send_enter_key)
                            {
                                // ENTER is sent only while this window has focus. Otherwise the
                                // method throws after the composition has already been terminated.
                                if (Hwnd == ImeAutoInternal.NativeMethods.IaGetFocusedHwnd())
                                {
                                    this.uiObject.SendKeys("{ENTER}");
                                }
                                else
                                {
                                    throw new System.ApplicationException("Associated UIObject does not have input focus.");
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new System.ApplicationException("Failed on NativeMethods.IaGetCurrentKeyboardProfile()");
                    }
                }
                if (this.behavior == ExecutionBehavior.DirectDrive)
                {
                    // DirectDrive uses a single shared-interface call and skips the Japanese ENTER
                    // handling.
                    if (!ImeSharedInterface.InterfaceService.IsiFinalizeComposition(this.Hwnd))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiFinalizeComposition()");
                    }
                }
            }
            // Invalidated again so that later reads of Composition reflect the state after
            // finalisation.
            if (composition != null)
            {
                composition.Invalidate();
            }
        }

        /// <summary>
        /// Retrieves an instance of CandidateWindow that represents Composition candidate.
        /// </summary>
        public CandidateWindow GetCandidateWindow()
        {
            // RegularProgrammatic requires this window to have focus before it builds a
            // CandidateWindow, while DirectDrive builds one without that check. Any other
            // behavior, Empty included, returns null rather than throwing.
            if (this.behavior == ExecutionBehavior.RegularProgrammatic)
            {
                if (this.Hwnd == ImeAutoInternal.NativeMethods.IaGetFocusedHwnd())
                {
                    return new CandidateWindow(this);
                }
                else
                {
                    throw new System.ApplicationException("This method works only when this InputMethod is associated with focusd UIObject.");
                }
            }
            if (this.behavior == ExecutionBehavior.DirectDrive)
            {
                return new CandidateWindow(this);
            }
            return null;
        }


        /// <summary>
        /// Retrieves an instance of CandidateWindow that represents Composition candidate.
        /// </summary>
        /// <param name="timeout">Not used.</param>
        /// <returns></returns>
        public CandidateWindow GetCandidateWindow(long timeout)
        {
            return this.GetCandidateWindow();
        }

        /// <summary>
        /// Retrieves an instance of CandidateWindow that represents Composition candidate.
        /// </summary>
        /// <param name="force">Not used.</param>
        /// <returns></returns>
        public CandidateWindow GetCandidateWindow(bool force)
        {
            return this.GetCandidateWindow();
        }

        /// <summary>
        /// Clears all IME Learinng for Japanese MSIME 2003.
        /// </summary>
        /// <remarks>
        /// Deprecated as of Mita beta5. This method is for backward compatibility. For IME's user dictionary access,
        /// please see ImeUserDictionary class in Mita.
        /// </remarks>
        public void ClearImeLearning()
        {
            // Only DirectDrive does any work. RegularProgrammatic returns quietly, Empty throws,
            // and a behavior outside these cases also returns without effect.
            switch (this.behavior)
            {
                case ExecutionBehavior.DirectDrive:
                    if (!ImeSharedInterface.InterfaceService.IsiClearImeLearning(Hwnd))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiClearImeLearning()");
                    }
                    break;
                case ExecutionBehavior.RegularProgrammatic:
                    // do nothing
                    break;
                case ExecutionBehavior.Empty:
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
            }
        }

        /// <summary>
        /// Resets IME configuration settings to factory default, just like IME's RESET button in console does.
        /// </summary>
        /// <remarks>
        /// Deprecated as of Mita beta5. This method is for backward compatibility. For IME's setting configuration,
        /// please see ImeSetting class in Mita.
        /// </remarks>
        public void ResetImePropertySetting()
        {
            // Same dispatch as ClearImeLearning: one shared-interface call in DirectDrive, nothing
            // in RegularProgrammatic and an exception for Empty.
            switch (this.behavior)
            {
                case ExecutionBehavior.DirectDrive:
                    if (!ImeSharedInterface.InterfaceService.IsiResetImePropertySetting(Hwnd))
                    {
                        throw new System.ApplicationException("Failed on InterfaceService.IsiResetImePropertySetting()");
                    }
                    break;
                case ExecutionBehavior.RegularProgrammatic:
                    // do nothing
                    break;
                case ExecutionBehavior.Empty:
                    throw new System.ApplicationException("Failed - Behavior property has an empty value.");
            }
        }

        /// <summary>
        /// Recomputed on every access rather than cached, so each use is a fresh UI Automation
        /// query. The handle is the element's NativeWindowHandleProperty, unboxed as int and
        /// widened to IntPtr. An element that has gone away raises ElementNotAvailableException,
        /// which the finalizer catches.
        /// </summary>
        internal IntPtr Hwnd
        {
            get
            {
                IntPtr hWnd;
                if (uiObject != null)
                {
                    hWnd = new IntPtr((int)uiObject.AutomationElement.GetCurrentPropertyValue(
                        AutomationElement.NativeWindowHandleProperty));
                }
                else
                {
                    hWnd = ImeAutoInternal.NativeMethods.IaGetFocusedHwnd();
                }
                return hWnd;
            }
        }

        /// <summary>
        /// Static table linking MicrosoftIme values to a culture, a TSF text service class ID and a
        /// profile GUID. The searches here compare those GUIDs with the system's keyboard profiles.
        /// Instances are created only inside Data.
        /// </summary>
        internal class ImeLookup
        {
            /// <summary>
            /// Filled by Data on first use and kept in this static field afterwards.
            /// </summary>
            private static ImeLookup[] data;

            /// <summary>
            /// Key used by GetImeLookupArrayFromMicrosoftIme to find this entry; when two entries
            /// share a key, the first one in the table wins.
            /// </summary>
            MicrosoftIme msIme;
            CultureInfo culture;
            /// <summary>
            /// clsid and profileGuid are compared with the class ID and profile GUID of enumerated
            /// keyboard profiles.
            /// </summary>
            Guid clsid;
            Guid profileGuid;

            private ImeLookup(MicrosoftIme msIme, CultureInfo culture, Guid clsid, Guid profileGuid)
            {
                this.msIme = msIme;
                this.culture = culture;
                this.clsid = clsid;
                this.profileGuid = profileGuid;
            }

            /// <summary>
            /// Expands msIme into candidate entries, then scans the enabled profiles for a TSF
            /// profile whose class ID and profile GUID both match. The outer loop runs over
            /// candidates, so candidate order sets preference: for
            /// ChineseSimplifiedMicrosoftPinyinIme, the Office12 entry is tried against every
            /// enabled profile before the Ime50 entry. With no match it returns false and a default
            /// profile.
            /// </summary>
            public static bool FindEnabledKeyboardProfile(MicrosoftIme msIme, out ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE profile)
            {
                bool returnValue = false;

                profile = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE();
                // Room for 256 profiles; only the first fetched entries are examined.
                ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[] installed = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[256];
                int fetched;
                // Use IaGetEnabledKeyboardProfiles() instead of IaGetInstalledKeyboardProfiles()
                // to always be able to accept manually activated IME profile.
                if (ImeAutoInternal.NativeMethods.IaGetEnabledKeyboardProfiles(0, installed, installed.Length, out fetched))
                {
                    // Throws ApplicationException for a MicrosoftIme value the expansion does not
                    // cover, before any profile is compared.
                    ArrayList lookups = GetImeLookupArrayFromMicrosoftIme(msIme);
                    for (int i = 0; i < lookups.Count && !returnValue; i++)
                    {
                        for (int j = 0; j < fetched && !returnValue; j++)
                        {
                            // Non-TSF profiles are skipped, so an IMM32 layout is never returned
                            // here.
                            if (installed[j].fTextService)
                            {
                                if (installed[j].clsid == ((ImeLookup)lookups[i]).clsid &&
                                    installed[j].guidProfile == ((ImeLookup)lookups[i]).profileGuid)
                                {
                                    // Setting returnValue ends both loops through their
                                    // conditions, so the first match is kept.
                                    returnValue = true;
                                    profile = installed[j];
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new System.ApplicationException("Failed on NativeMethods.IaGetEnabledKeyboardProfiles()");
                }

                return returnValue;
            }

            /// <summary>
            /// Same search as FindEnabledKeyboardProfile, run over the list from
            /// IaGetInstalledKeyboardProfiles instead of the enabled list.
            /// </summary>
            public static bool FindInstalledKeyboardProfile(MicrosoftIme msIme, out ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE profile)
            {
                bool returnValue = false;

                profile = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE();
                ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[] installed = new ImeAutoInternal.NativeMethods.IA_KEYBOARDPROFILE[256];
                int fetched;
                if (ImeAutoInternal.NativeMethods.IaGetInstalledKeyboardProfiles(0, installed, installed.Length, out fetched))
                {
                    ArrayList lookups = GetImeLookupArrayFromMicrosoftIme(msIme);
                    for (int i = 0; i < lookups.Count && !returnValue; i++)
                    {
                        for (int j = 0; j < fetched && !returnValue; j++)
                        {
                            if (installed[j].fTextService)
                            {
                                if (installed[j].clsid == ((ImeLookup)lookups[i]).clsid &&
                                    installed[j].guidProfile == ((ImeLookup)lookups[i]).profileGuid)
                                {
                                    returnValue = true;
                                    profile = installed[j];
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new System.ApplicationException("Failed on NativeMethods.IaGetInstalledKeyboardProfiles()");
                }
                return returnValue;
            }

            /// <summary>
            /// Compares only the profile GUID, not the class ID, against each candidate for msIme.
            /// Example: for JapaneseMicrosoftNaturalInput, the NaturalInput2003 and
            /// NaturalInput200281 entries carry the same profile GUID string. Any profile with that
            /// GUID therefore counts, whichever text service owns it.
            /// </summary>
            public static bool IsProfileGuidMicrosoftIme(Guid profileGuid, MicrosoftIme msIme)
            {
                ArrayList lookups = GetImeLookupArrayFromMicrosoftIme(msIme);
                for (int i = 0; i < lookups.Count; i++)
                {
                    if (((ImeLookup)lookups[i]).profileGuid == profileGuid)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Builds the 33-entry table on first read and returns the same array afterwards.
            /// Several entries share a profile GUID. GUID strings that differ only in letter case
            /// parse to equal Guid values, so the first and ninth entries compare equal on profile
            /// GUID.
            /// </summary>
            private static ImeLookup[] Data
            {
                get
                {
                    if (data != null) return data;

                    // The array size must match the number of entries assigned below. A slot left
                    // null would make the linear search in GetImeLookupArrayFromMicrosoftIme throw
                    // NullReferenceException when reached.
                    ImeLookup[] il = new ImeLookup[33];
                    il[( 0)] = new ImeLookup(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinImeOffice12, new CultureInfo(0x0804), new Guid("{157e7179-6c00-44a9-808f-1e9b5f83a226}"), new Guid("{1cf7758d-db56-452f-9925-7ec0a7ba0214}"));
                    il[( 1)] = new ImeLookup(MicrosoftIme.ChineseSimplifiedMicrosoftABCImeOffice12, new CultureInfo(0x0804), new Guid("{157e7179-6c00-44a9-808f-1e9b5f83a226}"), new Guid("{c4d24306-1633-41ae-921e-c2e5b9d46e6b}"));
                    il[( 2)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticImeOffice12, new CultureInfo(0x0404), new Guid("{35905cfa-a765-49c3-bacb-b2e74853895b}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e4419}"));
                    il[( 3)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieImeOffice12, new CultureInfo(0x0404), new Guid("{35905cfa-a765-49c3-bacb-b2e74853895b}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441b}"));
                    il[( 4)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieImeOffice12, new CultureInfo(0x0404), new Guid("{35905cfa-a765-49c3-bacb-b2e74853895b}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441d}"));
                    il[( 5)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewCantoneseImeOffice12, new CultureInfo(0x0404), new Guid("{35905cfa-a765-49c3-bacb-b2e74853895b}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441f}"));
                    il[( 6)] = new ImeLookup(MicrosoftIme.KoreanMicrosoftImeOffice12, new CultureInfo(0x0412), new Guid("{998d6aa4-e7fd-4b24-9872-33e70c8d85ad}"), new Guid("{9274506b-1bec-4f54-a4b5-135af5cba71e}"));
                    il[( 7)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftImeOffice12, new CultureInfo(0x0411), new Guid("{db9300a3-b9fd-4bb4-830d-53cfd9bec5b6}"), new Guid("{a76c93d9-5523-4e90-aafa-4db112f9ac76}"));
                    il[( 8)] = new ImeLookup(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme50, new CultureInfo(0x0804), new Guid("{81D4E9C9-1D3B-41BC-9E6C-4B40BF79E35E}"), new Guid("{1CF7758D-DB56-452F-9925-7EC0A7BA0214}"));
                    il[( 9)] = new ImeLookup(MicrosoftIme.ChineseSimplifiedMicrosoftABCImeLonghorn, new CultureInfo(0x0804), new Guid("{81D4E9C9-1D3B-41BC-9E6C-4B40BF79E35E}"), new Guid("{C4D24306-1633-41AE-921E-C2E5B9D46E6B}"));
                    il[(10)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme70, new CultureInfo(0x0404), new Guid("{67A3C170-C7C7-4AED-B6AF-09CEEC863C49}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e4419}"));
                    il[(11)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme70, new CultureInfo(0x0404), new Guid("{67A3C170-C7C7-4AED-B6AF-09CEEC863C49}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441b}"));
                    il[(12)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieIme70, new CultureInfo(0x0404), new Guid("{67A3C170-C7C7-4AED-B6AF-09CEEC863C49}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441d}"));
                    il[(13)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftPhoneticIme70, new CultureInfo(0x0404), new Guid("{67A3C170-C7C7-4AED-B6AF-09CEEC863C49}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441a}"));
                    il[(14)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftChangJieIme70, new CultureInfo(0x0404), new Guid("{67A3C170-C7C7-4AED-B6AF-09CEEC863C49}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441c}"));
                    il[(15)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftQuickChangJieIme70, new CultureInfo(0x0404), new Guid("{67A3C170-C7C7-4AED-B6AF-09CEEC863C49}"), new Guid("{e219eaa7-bd56-4559-bf61-8c39e54e441e}"));
                    il[(16)] = new ImeLookup(MicrosoftIme.KoreanMicrosoftImeLonghorn, new CultureInfo(0x0412), new Guid("{A028AE76-01B1-46C2-99C4-ACD9858AE02F}"), new Guid("{B5FE1F02-D5F2-4445-9C03-C568F23C99A1}"));
                    il[(17)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftImeLonghorn, new CultureInfo(0x0411), new Guid("{03B5835F-F03C-411B-9CE2-AA23E1171E36}"), new Guid("{A76C93D9-5523-4E90-AAFA-4DB112F9AC76}"));
                    il[(18)] = new ImeLookup(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme2003, new CultureInfo(0x0804), new Guid("{F3BA9074-6C7E-11D4-97FA-0080C882687E}"), new Guid("{F3BA9077-6C7E-11D4-97FA-0080C882687E}"));
                    il[(19)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2003, new CultureInfo(0x0404), new Guid("{531FDEBF-9B4C-4A43-A2AA-960E8FCDC732}"), new Guid("{B2F9C502-1742-11D4-9790-0080C882687E}"));
                    il[(20)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme2003, new CultureInfo(0x0404), new Guid("{F3BA9076-6C7E-11D4-97FA-0080C882687E}"), new Guid("{F3BA907A-6C7E-11D4-97FA-0080C882687E}"));
                    il[(21)] = new ImeLookup(MicrosoftIme.KoreanMicrosoftIme2003, new CultureInfo(0x0412), new Guid("{97bd1177-ad6c-11d5-a0b2-00b0d0b75f21}"), new Guid("{ccc6d51f-ad6c-11d5-a0b2-00b0d0b75f21}"));
                    il[(22)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftNaturalInput2003, new CultureInfo(0x0411), new Guid("{95d1d6ec-3f84-41b4-9c11-b1a974e91d8b}"), new Guid("{75E61AD7-8D9E-4436-A0BE-2098C0DDA2C1}"));
                    il[(23)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftImeStandard2003, new CultureInfo(0x0411), new Guid("{95d1d6ec-3f84-41b4-9c11-b1a974e91d8b}"), new Guid("{DAF93FA4-C39D-4AD8-BE61-16A1DFA3A1DA}"));
                    // This entry has the same class ID and profile GUID as the PinyinIme2003
                    // entry; it exists as a separate key so each name can be looked up directly.
                    il[(24)] = new ImeLookup(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme30, new CultureInfo(0x0804), new Guid("{F3BA9074-6C7E-11D4-97FA-0080C882687E}"), new Guid("{F3BA9077-6C7E-11D4-97FA-0080C882687E}"));
                    il[(25)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2002a, new CultureInfo(0x0404), new Guid("{531FDEBF-9B4C-4A43-A2AA-960E8FCDC732}"), new Guid("{B2F9C502-1742-11D4-9790-0080C882687E}"));
                    il[(26)] = new ImeLookup(MicrosoftIme.KoreanMicrosoftIme200261, new CultureInfo(0x0412), new Guid("{766a2c15-b226-4fd6-b52a-867b3ebf38d2}"), new Guid("{83c18f16-5dd8-4157-a34a-3c5ab2089e11}"));
                    il[(27)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftNaturalInput200281, new CultureInfo(0x0411), new Guid("{b3209488-cb34-4017-8e13-10cfca2519fe}"), new Guid("{75E61AD7-8D9E-4436-A0BE-2098C0DDA2C1}"));
                    il[(28)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftImeStandard200281, new CultureInfo(0x0411), new Guid("{b3209488-cb34-4017-8e13-10cfca2519fe}"), new Guid("{DAF93FA4-C39D-4AD8-BE61-16A1DFA3A1DA}"));
                    il[(29)] = new ImeLookup(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2002, new CultureInfo(0x0404), new Guid("{531FDEBF-9B4C-4A43-A2AA-960E8FCDC732}"), new Guid("{B2F9C502-1742-11D4-9790-0080C882687E}"));
                    il[(30)] = new ImeLookup(MicrosoftIme.KoreanMicrosoftIme200260, new CultureInfo(0x0412), new Guid("{766a2c14-b226-4fd6-b52a-867b3ebf38d2}"), new Guid("{e47abb1e-46ac-45f3-8a89-34f9d706da83}"));
                    il[(31)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftNaturalInput200280, new CultureInfo(0x0411), new Guid("{e9ba4710-1d6a-11d3-9983-00c04f7ad1a3}"), new Guid("{daf93fa4-c39d-4ad8-be61-16a1dfa3a1da}"));
                    il[(32)] = new ImeLookup(MicrosoftIme.JapaneseMicrosoftImeStandard200280, new CultureInfo(0x0411), new Guid("{e9ba4710-1d6a-11d3-9983-00c04f7ad1a3}"), new Guid("{DAF93FA4-C39D-4AD8-BE61-16A1DFA3A1DA}"));

                    data = il;
                    return data;
                }
            }

            /// <summary>
            /// Expands a MicrosoftIme value into table entries. Default and family values recurse
            /// into more specific values, and specific values are found in Data by linear search.
            /// Example: JapaneseDefaultIme expands to JapaneseMicrosoftImeStandard, which yields
            /// the Office12, Longhorn, Standard2003 and Standard200281 entries in that order.
            /// </summary>
            private static ArrayList GetImeLookupArrayFromMicrosoftIme(MicrosoftIme msIme)
            {
                ArrayList list = new ArrayList();

                switch (msIme)
                {
                    case MicrosoftIme.JapaneseDefaultIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.JapaneseMicrosoftImeStandard));
                        break;

                    case MicrosoftIme.KoreanDefaultIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.KoreanKoreanInputSystem));
                        break;

                    case MicrosoftIme.ChineseSimplifiedDefaultIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme));
                        break;

                    case MicrosoftIme.ChineseTraditionalDefaultIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme));
                        break;

                    // Only NaturalInput2003 and NaturalInput200281 are included;
                    // NaturalInput200280 is matched only when named directly.
                    case MicrosoftIme.JapaneseMicrosoftNaturalInput:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.JapaneseMicrosoftNaturalInput2003));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.JapaneseMicrosoftNaturalInput200281));
                        break;

                    case MicrosoftIme.JapaneseMicrosoftImeStandard:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.JapaneseMicrosoftImeOffice12));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.JapaneseMicrosoftImeLonghorn));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.JapaneseMicrosoftImeStandard2003));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.JapaneseMicrosoftImeStandard200281));
                        break;

                    // KoreanMicrosoftIme200260 is not part of this family and is found only when
                    // named directly.
                    case MicrosoftIme.KoreanKoreanInputSystem:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.KoreanMicrosoftImeOffice12));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.KoreanMicrosoftImeLonghorn));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.KoreanMicrosoftIme2003));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.KoreanMicrosoftIme200261));
                        break;

                    case MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinImeOffice12));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme50));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme2003));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme30));
                        break;

                    case MicrosoftIme.ChineseSimplifiedMicrosoftABCIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseSimplifiedMicrosoftABCImeOffice12));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseSimplifiedMicrosoftABCImeLonghorn));
                        break;

                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticImeOffice12));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme70));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2003));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2002a));
                        break;

                    case MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieImeOffice12));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme70));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme2003));
                        break;

                    case MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieImeOffice12));
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieIme70));
                        break;

                    case MicrosoftIme.ChineseTraditionalMicrosoftNewCantoneseIme:
                        list.AddRange(GetImeLookupArrayFromMicrosoftIme(MicrosoftIme.ChineseTraditionalMicrosoftNewCantoneseImeOffice12));
                        break;

                    // Each value here needs a matching msIme in Data. The first match is used, and
                    // a missing one throws instead of returning an empty list.
                    case MicrosoftIme.JapaneseMicrosoftImeOffice12:
                    case MicrosoftIme.JapaneseMicrosoftImeLonghorn:
                    case MicrosoftIme.JapaneseMicrosoftImeStandard2003:
                    case MicrosoftIme.JapaneseMicrosoftNaturalInput2003:
                    case MicrosoftIme.JapaneseMicrosoftImeStandard200281:
                    case MicrosoftIme.JapaneseMicrosoftNaturalInput200281:
                    case MicrosoftIme.JapaneseMicrosoftImeStandard200280:
                    case MicrosoftIme.JapaneseMicrosoftNaturalInput200280:
                    case MicrosoftIme.KoreanMicrosoftImeOffice12:
                    case MicrosoftIme.KoreanMicrosoftImeLonghorn:
                    case MicrosoftIme.KoreanMicrosoftIme2003:
                    case MicrosoftIme.KoreanMicrosoftIme200261:
                    case MicrosoftIme.KoreanMicrosoftIme200260:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftPinyinImeOffice12:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftABCImeOffice12:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme50:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftABCImeLonghorn:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme2003:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme30:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticImeOffice12:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieImeOffice12:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieImeOffice12:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewCantoneseImeOffice12:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme70:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme70:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieIme70:
                    case MicrosoftIme.ChineseTraditionalMicrosoftPhoneticIme70:
                    case MicrosoftIme.ChineseTraditionalMicrosoftChangJieIme70:
                    case MicrosoftIme.ChineseTraditionalMicrosoftQuickChangJieIme70:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2003:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme2003:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2002a:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme2002:
                        int index = -1;
                        for (int i = 0; i < Data.Length; i++)
                        {
                            if (Data[i].msIme == msIme)
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index >= 0)
                        {
                            list.Add( Data[index]);
                        }
                        else
                        {
                            throw new System.ApplicationException(string.Format(CultureInfo.InvariantCulture, "Cannot find definition of {0} in Data[] array.", msIme.ToString()));
                        }
                        break;

                    // Any value not listed, MicrosoftIme.Null included, throws. Since every case
                    // either adds at least one entry or throws, callers never receive an empty
                    // list.
                    default:
                        throw new System.ApplicationException(string.Format(CultureInfo.InvariantCulture, "There is no section for {0} in this method.", msIme.ToString()));
                }

                return list;
            }
        }

        /// <summary>
        /// Outcome of the last shared-interface initialisation: NotInitialized before any
        /// DirectDrive activation and after finalisation, InitializeSuccess or InitializeFailed for
        /// an IME the initialiser handles, and NotSupported for one it has no case for.
        /// </summary>
        internal enum ImeSharedInterfaceInitializeStatus
        {
            NotInitialized,
            InitializeSuccess,
            InitializeFailed,
            NotSupported,
        }

        /// <summary>
        /// Picks the UI language for IsiInitialize from the requested IME, stores the outcome in
        /// initStatusForImeSharedInterface and returns it. The IME is recorded only on success, so
        /// after a failure the next call tries again. Example: after a success for
        /// KoreanMicrosoftImeOffice12, a second call with the same IME returns InitializeSuccess
        /// without calling IsiInitialize.
        /// </summary>
        private ImeSharedInterfaceInitializeStatus initializeImeSharedInterface(IntPtr hwnd, MicrosoftIme specifyMsIme)
        {
            // Initialisation runs again unless the stored status is a success for the same IME.
            if (this.initStatusForImeSharedInterface != ImeSharedInterfaceInitializeStatus.InitializeSuccess ||
                specifyMsIme != this.currentMsImeForImeSharedInterfaceService)
            {
                // The Office12 IMEs and the Longhorn, Ime50 and Ime70 IMEs map to different
                // language constants. Pinyin and ABC values of the same generation share one case.
                switch (specifyMsIme)
                {
                    case MicrosoftIme.JapaneseMicrosoftImeOffice12:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_JAPANESE))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    case MicrosoftIme.JapaneseMicrosoftImeLonghorn:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_JAPANESE_VISTA))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    case MicrosoftIme.KoreanMicrosoftImeOffice12:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_KOREAN))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    case MicrosoftIme.KoreanMicrosoftImeLonghorn:
                        // UILANG_KOREAN_VISTA = 3
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_KOREAN_VISTA))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    case MicrosoftIme.ChineseSimplifiedMicrosoftPinyinImeOffice12:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftABCImeOffice12:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_PRC))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    case MicrosoftIme.ChineseSimplifiedMicrosoftPinyinIme50:
                    case MicrosoftIme.ChineseSimplifiedMicrosoftABCImeLonghorn:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_PRC_VISTA))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticImeOffice12:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieImeOffice12:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieImeOffice12:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewCantoneseImeOffice12:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_TAIWAN))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewPhoneticIme70:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_TAIWAN_4))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    // The two New ChangJie Ime70 values use the same language constant as
                    // NewPhoneticIme70, in a separate case.
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewChangJieIme70:
                    case MicrosoftIme.ChineseTraditionalMicrosoftNewQuickChangJieIme70:
                        if (ImeSharedInterface.InterfaceService.IsiInitialize(hwnd, (int)ImeSharedInterface.InterfaceService.IsiUiLanguage.EAIME_UILANG_TAIWAN_4))
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeSuccess;
                            this.currentMsImeForImeSharedInterfaceService = specifyMsIme;
                        }
                        else
                        {
                            this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.InitializeFailed;
                        }
                        break;
                    // Every value without a case above, including default aliases and all 2003 and
                    // 2002 values, becomes NotSupported without calling IsiInitialize. The stored
                    // IME is left unchanged.
                    default:
                        this.initStatusForImeSharedInterface = ImeSharedInterfaceInitializeStatus.NotSupported;
                        break;
                }
            }
            // Returns the stored status, so a skipped initialisation reports the earlier success.
            return this.initStatusForImeSharedInterface;
        }
    }
}
