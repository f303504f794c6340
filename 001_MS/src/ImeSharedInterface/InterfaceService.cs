/*
 * Declares the managed side of a native IME automation interface: constants and enums that mirror
 * native values, P/Invoke entry points into ImeAutoNs.dll, and structs that those calls fill in.
 * Most entry points take a window handle and report success as a bool, and IsiInitialize takes the
 * IME as an int, which IsiUiLanguage values supply when cast. Composition data arrives through
 * IsiGetCompositionStatus as one ISI_COMPOSITION with clause data packed flat. GetClause unpacks
 * that data five ints at a time into an ISI_COMPCLAUSE, and the GetClause*Text helpers slice the
 * inline strings with those offsets. The string overload of IsiGetCandidateItemText wraps the
 * buffer overload, sizing it from Win32.MAX_PATH.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ImeSharedInterface
{
    /// <summary>
    /// Interface between native and .Net
    /// </summary>
    public class InterfaceService
    {
        //
        // Language IMEs
        //
        public const int ISI_LHIME_CHS = 1;
        public const int ISI_LHIME_CHT = 2;
        public const int ISI_LHIME_KOR = 3;
        public const int ISI_LHIME_JPN = 4;

        //
        // One-core IMEs
        //
        public const int ISI_O12IME_CHS = 5;
        public const int ISI_O12IME_CHT = 6;
        public const int ISI_O12IME_KOR = 7;
        public const int ISI_O12IME_JPN = 8;

        /// <summary>
        /// The UI language (and IME generation) IsiInitialize attaches to: the Vista IMEs take the
        /// ISI_LHIME_* values, the Office 12 IMEs the ISI_O12IME_* ones.
        /// </summary>
        public enum IsiUiLanguage
        {
            /// <summary>
            /// Each member takes its value from one of the ISI_ constants above, so casting a
            /// member to int gives the value to pass as IsiInitialize's ime argument: the values 1
            /// to 4 name the ISI_LHIME group and 5 to 8 the ISI_O12IME group, so a single number
            /// selects both language and group.
            /// </summary>
            EAIME_UILANG_PRC_VISTA = ISI_LHIME_CHS,
            EAIME_UILANG_TAIWAN_4 = ISI_LHIME_CHT,
            EAIME_UILANG_KOREAN_VISTA = ISI_LHIME_KOR,
            EAIME_UILANG_JAPANESE_VISTA = ISI_LHIME_JPN,
            EAIME_UILANG_PRC = ISI_O12IME_CHS,
            EAIME_UILANG_TAIWAN = ISI_O12IME_CHT,
            EAIME_UILANG_KOREAN = ISI_O12IME_KOR,
            EAIME_UILANG_JAPANESE = ISI_O12IME_JPN,
        }

        /// <summary>
        /// ISI_MAXCOMPSTR and ISI_MAXCOMPCLAUSE are SizeConst values in the structs below, so they
        /// fix the marshaled struct size and have to agree with the layout the native side writes.
        /// </summary>
        public const int ISI_MAXCOMPSTR = 512;
        public const int ISI_MAXCOMPCLAUSE = 128;
        public const int ISI_MAXPROFDESC = 128;
        public const int ISI_MAXLANGUAGES = 256;
        public const int ISI_MAXPROFILES = 256;

        /// <summary>
        /// These codes land in the attr field of a clause, and AttrName turns them back into their
        /// names. ISI_ATTR_NONE is -1, outside the 0 to 5 run of the others.
        /// </summary>
        public const int ISI_ATTR_INPUT = 0x00;
        public const int ISI_ATTR_TARGET_CONVERTED = 0x01;
        public const int ISI_ATTR_CONVERTED = 0x02;
        public const int ISI_ATTR_TARGET_NOTCONVERTED = 0x03;
        public const int ISI_ATTR_INPUT_ERROR = 0x04;
        public const int ISI_ATTR_FIXEDCONVERTED = 0x05;
        public const int ISI_ATTR_NONE = -1;

        public const int ISI_MAX_INPUTSCOPE = 48;

        /// <summary>
        /// Single-bit members can be OR'ed together, and DoNotCare sits on the sign bit apart from
        /// all mode bits.
        /// </summary>
        [Flags]
        public enum IsiImeConversionMode
        {
            Alphanumeric = 0, //ISM_DATA_ALPHANUMERIC
            Native = 0x0001, //ISM_DATA_NATIVE
            Katakana = 0x0002, //ISM_DATA_KATAKANA
            FullShape = 0x0008, //ISM_DATA_FULLSHAPE
            Roman = 0x0010, //ISM_DATA_ROMAN
            HanjaConvert = 0x0040, //ISM_DATA_HANJACONVERT
            SoftKBD = 0x0080, //ISM_DATA_SOFTKBD
            NoConversion = 0x0100, //ISM_DATA_NOCONVERSION
            EUDC = 0x0200, //ISM_DATA_EUDC
            Symbol = 0x0400,//ISM_DATA_SYMBOL
            /// <summary>
            /// 0x80000000 is larger than int.MaxValue, so unchecked is needed to fold it into
            /// int.MinValue for this int-backed enum.
            /// </summary>
            DoNotCare = unchecked((Int32)0x80000000), //ISM_DATA_DONTCARE
            //COMBI
            Hiragana = 0x19,//ISM_DATA_HIRAGANA
            /// <summary>
            /// These combinations are sums of the bits above, for example Hiragana 0x19 = Native
            /// 0x1 | FullShape 0x8 | Roman 0x10, FullWidthKatakana 0x1B adds Katakana 0x2, and
            /// HalfWidthKatakana 0x13 = Native | Katakana | Roman. FullWidthAlphaNumeric equals
            /// FullShape and HalfWidthAlphaNumeric equals Alphanumeric, so ToString of such a value
            /// may print either name.
            /// </summary>
            FullWidthKatakana = 0x1B,//ISM_DATA_FULLWIDTHKATAKANA
            HalfWidthKatakana = 0x13,//ISM_DATA_HALFWIDTHKATAKANA
            FullWidthAlphaNumeric = 0x8,//ISM_DATA_FULLWIDTHALPHANUMERIC
            HalfWidthAlphaNumeric = 0x0,//ISM_DATA_HALFWIDTHALPHANUMERIC
        }

        [Flags]
        public enum IsiImeSentenceMode
        {
            None = 0x0000, //ISM_DATA_NONE
            PluralClause = 0x0001, //ISM_DATA_PLURALCLAUSE
            SingleConversion = 0x0002,//ISM_DATA_SINGLECONVERSION
            Automatic = 0x0004, //ISM_DATA_AUTOMATIC
            PhrasePrediction = 0x0008, //ISM_DATA_PHRASEPREDICT
            Conversation = 0x0010, //ISM_DATA_CONVERSATION
            DoNotCare = unchecked((Int32)0x80000000), //ISM_DATA_DONTCARE
            //COMBI
            General = 0x08, //ISM_DATA_GENERAL = ISM_DATA_PHRASEPREDICT
            /// <summary>
            /// These aliases share values with members above: General equals PhrasePrediction,
            /// BiasForNames equals PluralClause, BiasForSpeech equals Conversation, and
            /// NoConversion equals None. Because None is zero, HasFlag(None) is true for every
            /// value.
            /// </summary>
            BiasForNames = 0x01,//ISM_DATA_BIAS_FOR_NAMES = ISM_DATA_PLURALCLAUSE
            BiasForSpeech = 0x10,//ISM_DATA_BIAS_FOR_SPEECH = ISM_DATA_CONVERSATION
            NoConversion = 0x0000,//ISM_DATA_NO_CONVERSION = ISM_DATA_NONE
        }

        /// <summary>
        /// One bit per scope, from bit 0 (DEFAULT) to bit 47 (HANJA), which gives 48 members and
        /// matches ISI_MAX_INPUTSCOPE. The ulong base type is not CLS-compliant, hence the
        /// attribute.
        /// </summary>
        [Flags, CLSCompliant(false)]
        public enum IsiImeInputScope : ulong
        {
            EAIME_INPUTSCOPE_DEFAULT = 0x0000000000000001,
            EAIME_INPUTSCOPE_URL = 0x0000000000000002,
            EAIME_INPUTSCOPE_FILE_FULLFILEPATH = 0x0000000000000004,
            EAIME_INPUTSCOPE_FILE_FILENAME = 0x0000000000000008,
            EAIME_INPUTSCOPE_EMAIL_USERNAME = 0x0000000000000010,
            EAIME_INPUTSCOPE_EMAIL_SMTPEMAILADDRESS = 0x0000000000000020,
            EAIME_INPUTSCOPE_LOGINNAME = 0x0000000000000040,
            EAIME_INPUTSCOPE_PERSONALNAME_FULLNAME = 0x0000000000000080,
            EAIME_INPUTSCOPE_PERSONALNAME_PREFIX = 0x0000000000000100,
            EAIME_INPUTSCOPE_PERSONALNAME_GIVENNAME = 0x0000000000000200,
            EAIME_INPUTSCOPE_PERSONALNAME_MIDDLENAME = 0x0000000000000400,
            EAIME_INPUTSCOPE_PERSONALNAME_SURNAME = 0x0000000000000800,
            EAIME_INPUTSCOPE_PERSONALNAME_SUFFIX = 0x0000000000001000,
            EAIME_INPUTSCOPE_ADDRESS_FULLPOSTALADDRESS = 0x0000000000002000,
            EAIME_INPUTSCOPE_ADDRESS_POSTALCODE = 0x0000000000004000,
            EAIME_INPUTSCOPE_ADDRESS_STREET = 0x0000000000008000,
            EAIME_INPUTSCOPE_ADDRESS_STATEORPROVINCE = 0x0000000000010000,
            EAIME_INPUTSCOPE_ADDRESS_CITY = 0x0000000000020000,
            EAIME_INPUTSCOPE_ADDRESS_COUNTRYNAME = 0x0000000000040000,
            EAIME_INPUTSCOPE_ADDRESS_COUNTRYSHORTNAME = 0x0000000000080000,
            EAIME_INPUTSCOPE_CURRENCY_AMOUNTANDSYMBOL = 0x0000000000100000,
            EAIME_INPUTSCOPE_CURRENCY_AMOUNT = 0x0000000000200000,
            EAIME_INPUTSCOPE_DATE_FULLDATE = 0x0000000000400000,
            EAIME_INPUTSCOPE_DATE_MONTH = 0x0000000000800000,
            EAIME_INPUTSCOPE_DATE_DAY = 0x0000000001000000,
            EAIME_INPUTSCOPE_DATE_YEAR = 0x0000000002000000,
            EAIME_INPUTSCOPE_DATE_MONTHNAME = 0x0000000004000000,
            EAIME_INPUTSCOPE_DATE_DAYNAME = 0x0000000008000000,
            EAIME_INPUTSCOPE_DIGITS = 0x0000000010000000,
            EAIME_INPUTSCOPE_NUMBER = 0x0000000020000000,
            EAIME_INPUTSCOPE_ONECHAR = 0x0000000040000000,
            EAIME_INPUTSCOPE_PASSWORD = 0x0000000080000000,
            EAIME_INPUTSCOPE_TELEPHONE_FULLTELEPHONENUMBER = 0x0000000100000000,
            EAIME_INPUTSCOPE_TELEPHONE_COUNTRYCODE = 0x0000000200000000,
            EAIME_INPUTSCOPE_TELEPHONE_AREACODE = 0x0000000400000000,
            EAIME_INPUTSCOPE_TELEPHONE_LOCALNUMBER = 0x0000000800000000,
            EAIME_INPUTSCOPE_TIME_FULLTIME = 0x0000001000000000,
            EAIME_INPUTSCOPE_TIME_HOUR = 0x0000002000000000,
            EAIME_INPUTSCOPE_TIME_MINORSEC = 0x0000004000000000,
            EAIME_INPUTSCOPE_NUMBER_FULLWIDTH = 0x0000008000000000,
            EAIME_INPUTSCOPE_ALPHANUMERIC_HALFWIDTH = 0x0000010000000000,
            EAIME_INPUTSCOPE_ALPHANUMERIC_FULLWIDTH = 0x0000020000000000,
            EAIME_INPUTSCOPE_CURRENCY_CHINESE = 0x0000040000000000,
            EAIME_INPUTSCOPE_BOPOMOFO = 0x0000080000000000,
            EAIME_INPUTSCOPE_HIRAGANA = 0x0000100000000000,
            EAIME_INPUTSCOPE_KATAKANA_HALFWIDTH = 0x0000200000000000,
            EAIME_INPUTSCOPE_KATAKANA_FULLWIDTH = 0x0000400000000000,
            EAIME_INPUTSCOPE_HANJA = 0x0000800000000000
        }


        #region Interface function

        //
        // Initialize Interface service
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiInitialize(IntPtr hwnd, int ime);

        //
        // Finalize Interface service
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiUninitialize(IntPtr hwnd);


        //
        // Open/Close IME
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiGetImeOnOff(IntPtr hwnd, out bool fImeOn);

        /// <summary>
        /// The bool parameters and return values here marshal by default as the 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiSetImeOnOff(IntPtr hwnd, bool fImeOn);

        //
        // IME Conversion mode
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiGetImeConversionMode(IntPtr hwnd, out IsiImeConversionMode convMode);

        /// <summary>
        /// Enum arguments marshal as their underlying int, so combined flag values pass straight
        /// through.
        /// </summary>
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiSetImeConversionMode(IntPtr hwnd, IsiImeConversionMode convMode);

        //
        // IME Sentence mode
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiGetImeSentenceMode(IntPtr hwnd, out IsiImeSentenceMode sentMode);

        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiSetImeSentenceMode(IntPtr hwnd, IsiImeSentenceMode sentMode);


        //
        // SendKeys
        //
        [DllImport("ImeAutoNs.dll", CharSet = CharSet.Unicode)]
        public static extern bool IsiSendKeys(IntPtr hwnd, string inputText);

        //
        // Composition string
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiGetCompositionStatus(IntPtr hwnd, out ISI_COMPOSITION composition);

        //
        // DisplayString
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiGetDisplayString(IntPtr hwnd, out ISI_DISPLAYSTRING displaystring);

        //
        // Do conversion implicitly
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiConvert(IntPtr hwnd);

        //
        // Finalize Compostion
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiFinalizeComposition(IntPtr hwnd);

        //
        // Candidate window
        //
        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiIsCandidateWindowVisible();

        /// <summary>
        /// The candidate calls take no window handle, unlike the calls above. They return or take
        /// plain Int32 indexes.
        /// </summary>
        [DllImport("ImeAutoNs.dll")]
        public static extern Int32 IsiGetCandidateItemsCount();

        [DllImport("ImeAutoNs.dll")]
        public static extern Int32 IsiGetCandidateItemsSelectedIndex();

        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiSetCandidateItemsSelectedIndex(Int32 index);

        /// <summary>
        /// CharSet.Unicode makes the StringBuilder a UTF-16 buffer. cchTextBufSize counts
        /// characters, not bytes.
        /// </summary>
        [DllImport("ImeAutoNs.dll", CharSet = CharSet.Unicode)]
        public static extern bool IsiGetCandidateItemText(Int32 index, StringBuilder pszTextBuf, Int32 cchTextBufSize);

        /// <summary>
        /// Builds a buffer, calls the native overload with the buffer's Capacity as its size, and
        /// returns the text on success or an empty string when the native call returns false.
        /// </summary>
        public static string IsiGetCandidateItemText(Int32 index)
        {
            // Capacity is MAX_PATH, 260 characters, so that is the size the native call is told it
            // may write into.
            StringBuilder textBuf = new StringBuilder(Win32.MAX_PATH);

            if (IsiGetCandidateItemText(index, textBuf, textBuf.Capacity))
                return textBuf.ToString();
            return ("");
        }

        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiIsCandidateItemVisible(Int32 index);
        #endregion


        #region Non Standard function
        //TIP specific function

        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiClearImeLearning(IntPtr hwnd);

        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiResetImePropertySetting(IntPtr hwnd);

        /// <summary>
        /// The whole scope bit set travels as one 64-bit value alongside cCount.
        /// </summary>
        [DllImport("ImeAutoNs.dll"), CLSCompliant(false)]
        public static extern bool IsiSetImeInputScope(IntPtr hwnd, IsiImeInputScope inputScope, int cCount);

        #endregion


        #region CUAS

        /// <summary>
        /// With long as the base type, the out parameter of IsiGetImeClientType is an 8-byte slot,
        /// and the set call passes a 64-bit value.
        /// </summary>
        public enum IsiImeClientType: long
        {
            EAIME_CLIENT_TSF_NATIVE = 0x00000001,
            EAIME_CLIENT_TSF_TRANSITORY = 0x00000002,
            EAIME_CLIENT_IMM_PSEUDO = 0x00000003,
            EAIME_CLIENT_IMM_TRUEINLINE = 0x00000004,
            EAIME_CLIENT_OTHER = 0
        }

        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiGetImeClientType(IntPtr hwnd, out IsiImeClientType clientType);

        [DllImport("ImeAutoNs.dll")]
        public static extern bool IsiSetImeClientType(IntPtr hwnd, IsiImeClientType clientType);

        #endregion


        #region Definitions (RecoJpn only)

        /// <summary>
        /// The five fields follow the order of each five-int group in ISI_COMPOSITION.aClausesData,
        /// which GetClause copies in. ichText and cchText are a character offset and length into
        /// szText, and the reading pair does the same for szReadingText.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), ComVisibleAttribute(false)]
        public struct ISI_COMPCLAUSE
        {
            public int ichText;
            public int cchText;
            public int ichReadingText;
            public int cchReadingText;
            public int attr;

            /// <summary>
            /// Maps attr to the name of the matching ISI_ATTR_ constant and falls back to
            /// "&lt;unknown&gt;" for any other value.
            /// </summary>
            public string AttrName
            {
                get
                {
                    string ret = "<unknown>";
                    switch (attr)
                    {
                        case ISI_ATTR_INPUT:
                            ret = "ISI_ATTR_INPUT";
                            break;
                        case ISI_ATTR_TARGET_CONVERTED:
                            ret = "ISI_ATTR_TARGET_CONVERTED";
                            break;
                        case ISI_ATTR_CONVERTED:
                            ret = "ISI_ATTR_CONVERTED";
                            break;
                        case ISI_ATTR_TARGET_NOTCONVERTED:
                            ret = "ISI_ATTR_TARGET_NOTCONVERTED";
                            break;
                        case ISI_ATTR_INPUT_ERROR:
                            ret = "ISI_ATTR_INPUT_ERROR";
                            break;
                        case ISI_ATTR_FIXEDCONVERTED:
                            ret = "ISI_ATTR_FIXEDCONVERTED";
                            break;
                        case ISI_ATTR_NONE:
                            ret = "ISI_ATTR_NONE";
                            break;
                    }
                    return ret;
                }
            }
        }

        /// <summary>
        /// Sequential layout with ByValTStr embeds each string inline as ISI_MAXCOMPSTR UTF-16
        /// characters. That count includes the terminating null, so at most 511 characters come
        /// back in each string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), ComVisibleAttribute(false)]
        public struct ISI_COMPOSITION
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ISI_MAXCOMPSTR)]
            public String szText;
            public Int32 cchText;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ISI_MAXCOMPSTR)]
            public String szReadingText;
            public Int32 cchReadingText;

            public Int32 cClauses;

            /// <summary>
            /// A flat block of ISI_MAXCOMPCLAUSE * 5 = 640 ints, five per clause: ichText, cchText,
            /// ichReadingText, cchReadingText, attr. Only the first cClauses groups are read.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = ISI_MAXCOMPCLAUSE * 5)]
            public Int32[] aClausesData;

            public Int32 ichCaretCharIndex;

            /// <summary>
            /// returns the composition information of the specified clause
            /// </summary>
            /// <param name="index"></param>
            /// <returns></returns>
            public ISI_COMPCLAUSE GetClause(int index)
            {
                // For an index outside 0 to cClauses-1 the zero-filled struct is returned. Its
                // attr is 0, which reads as ISI_ATTR_INPUT and not "<unknown>", so callers wanting
                // a clear miss should check the range themselves as the methods below do.
                ISI_COMPCLAUSE c = new ISI_COMPCLAUSE();
                if (index >= 0 && index < cClauses)
                {
                    // Index 2 gives i = 10, reading elements 10 to 14.
                    int i = index * 5;
                    c.ichText = this.aClausesData[i];
                    c.cchText = this.aClausesData[i + 1];
                    c.ichReadingText = this.aClausesData[i + 2];
                    c.cchReadingText = this.aClausesData[i + 3];
                    c.attr = this.aClausesData[i + 4];
                }
                return c;
            }

            /// <summary>
            /// Returns the text content of the composition string
            /// </summary>
            /// <param name="index">the index of the clause</param>
            /// <returns>the text content</returns>
            public string GetClauseText(int index)
            {
                if(index >= 0 && index < cClauses)
                {
                    // Relies on the clause's ichText and cchText lying inside szText. Substring
                    // throws if they run past its end. For example, ichText 3 and cchText 2 on a
                    // 6-character text return characters 3 and 4. An out-of-range index returns
                    // "".
                    return this.szText.Substring(this.GetClause(index).ichText, this.GetClause(index).cchText);
                }
                return "";
            }

            /// <summary>
            /// Returns the reading content of the specified composition string
            /// </summary>
            /// <param name="index">the index of the clause</param>
            /// <returns>the reading content</returns>
            public string GetClauseReadingText(int index)
            {
                if (index >= 0 && index < cClauses)
                {
                    // Same as GetClauseText but uses the reading offsets against szReadingText,
                    // under the same requirement that they fit inside that string.
                    return this.szReadingText.Substring(this.GetClause(index).ichReadingText, this.GetClause(index).cchReadingText);
                }
                return "";
            }

            /// <summary>
            /// Returns the attribute of the specified composition string
            /// </summary>
            /// <param name="index">the index of the clause</param>
            /// <returns>the attribute name</returns>
            public string GetClauseAttrText(int index)
            {
                if (index >= 0 && index < cClauses)
                {
                    // The range check above makes an out-of-range index return "" instead of the
                    // ISI_ATTR_INPUT name the zero-filled struct would give.
                    return this.GetClause(index).AttrName;
                }
                return "";
            }
        }

        /// <summary>
        /// Filled by IsiGetDisplayString with the same inline ISI_MAXCOMPSTR-character buffer as
        /// the composition text, plus a separate character count in cchText.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), ComVisibleAttribute(false)]
        public struct ISI_DISPLAYSTRING
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ISI_MAXCOMPSTR)]
            public String szText;
            public Int32 cchText;
        }
        #endregion
    }
}
