namespace  MS.Internal.Mita.Input
{
    // Summary:
    //     Specifies the status of a clause in the IME composition string.
    public enum ClauseStatus
    {
        // Summary:
        //     Specifies that user is inputting text from the keyboard.
        Input = 0x01,
        //
        // Summary:
        //     Specifies that text within the clause is fixed.
        TargetConverted = 0x02,
        //
        // Summary:
        //     Specifies that the clause is converted (the clause may have lost input focus).
        Converted = 0x03,
        //
        // Summary:
        //     Specifies that the text within the clause has not been fixed yet.
        TargetNotConverted = 0x04,
        //
        // Summary:
        //     Specifies that an error has occurred. The IME might display this value, for
        //     example, if errors occur while fixing the clause.
        InputError = 0x05,
        //
        // Summary:
        //     Specifies that the text within the clause is fixed, but has not yet been converted.
        FixedConverted = 0x06,
        //
        // Summary:
        //     Specifies that the clause string has attribute.
        Other = 0x07,
        //
        // Summary:
        //     Same to Input.
        PreConversion = 0x01,
        //
        // Summary:
        //     Same to TargetConverted.
        EditablePhrase = 0x02,
        //
        // Summary:
        //     Same to TargetNotConverted.
        PhraseLengthAdjustment = 0x04,
        //
        // Summary:
        //     Same to InputError.
        LowConfidenceCharacters = 0x05,
    }
    
    // Summary:
    //     The Microsoft IMEs the automation knows: generic names (a language's default IME, an IME
    //     family) and the releases they expand to.
    public enum MicrosoftIme
    {
        Null = 0,
        JapaneseDefaultIme,
        JapaneseMicrosoftImeStandard,
        JapaneseMicrosoftNaturalInput,
        JapaneseMicrosoftImeOffice12,
        JapaneseMicrosoftImeLonghorn,
        JapaneseMicrosoftImeStandard2003,
        JapaneseMicrosoftNaturalInput2003,
        JapaneseMicrosoftImeStandard200281,
        JapaneseMicrosoftNaturalInput200281,
        JapaneseMicrosoftImeStandard200280,
        JapaneseMicrosoftNaturalInput200280,
        KoreanDefaultIme,
        KoreanKoreanInputSystem,
        KoreanMicrosoftImeOffice12,
        KoreanMicrosoftImeLonghorn,
        KoreanMicrosoftIme2003,
        KoreanMicrosoftIme200261,
        KoreanMicrosoftIme200260,
        ChineseSimplifiedDefaultIme,
        ChineseSimplifiedMicrosoftPinyinIme,
        ChineseSimplifiedMicrosoftABCIme,
        ChineseSimplifiedMicrosoftPinyinImeOffice12,
        ChineseSimplifiedMicrosoftABCImeOffice12,
        ChineseSimplifiedMicrosoftPinyinIme50,
        ChineseSimplifiedMicrosoftABCImeLonghorn,
        ChineseSimplifiedMicrosoftPinyinIme2003,
        ChineseSimplifiedMicrosoftPinyinIme30,
        ChineseTraditionalDefaultIme,
        ChineseTraditionalMicrosoftNewPhoneticIme,
        ChineseTraditionalMicrosoftNewChangJieIme,
        ChineseTraditionalMicrosoftNewQuickChangJieIme,
        ChineseTraditionalMicrosoftNewCantoneseIme,
        ChineseTraditionalMicrosoftNewPhoneticImeOffice12,
        ChineseTraditionalMicrosoftNewChangJieImeOffice12,
        ChineseTraditionalMicrosoftNewQuickChangJieImeOffice12,
        ChineseTraditionalMicrosoftNewCantoneseImeOffice12,
        ChineseTraditionalMicrosoftNewPhoneticIme70,
        ChineseTraditionalMicrosoftNewChangJieIme70,
        ChineseTraditionalMicrosoftNewQuickChangJieIme70,
        ChineseTraditionalMicrosoftPhoneticIme70,
        ChineseTraditionalMicrosoftChangJieIme70,
        ChineseTraditionalMicrosoftQuickChangJieIme70,
        ChineseTraditionalMicrosoftNewPhoneticIme2003,
        ChineseTraditionalMicrosoftNewChangJieIme2003,
        ChineseTraditionalMicrosoftNewPhoneticIme2002a,
        ChineseTraditionalMicrosoftNewPhoneticIme2002,
    }

    // Summary:
    //     Specifies the execution behavior of the time action.
    public enum ExecutionBehavior
    {
        // Summary:
        //     No behavior chosen; the IME operations reject it.
        Empty = 0,
        // Summary:
        //     Default.
        RegularProgrammatic = 1,
        DirectDrive = 2,
    }
    /// <summary>
    /// Input method editor (IME) conversion modes. This enumeration is a bit-field
    /// enumeration.
    /// 
    /// You can also construct a conversion mode value by combining multiple conversion modes.
    /// For example, hiragana-fixed mode = ImeConversionMode.Hiragana | ImeConversionMode.Fixed.
    /// 
    /// Whether each conversion mode bit is honored by the current thread's input language depends
    /// on IME implementation.
    /// </summary>
    [System.Flags]
    public enum ImeConversionMode
    {
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies alphanumeric mode.
        Alphanumeric = 0x0000,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies native mode.
        Native = 0x0001,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies Katakana mode.
        Katakana = 0x0002,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies full-shape mode.
        FullShape = 0x0008,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies Roman character mode.
        Roman = 0x0010,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies character code mode.
        CharCode = 0x0020,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies no conversion.
        NoConversion = 0x0100,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies that a scope is being edited using an external dictionary.
        EUDC = 0x0200,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies symbol mode.
        Symbol = 0x0400,
        //
        // Summary:
        //     Enables you to specify an IME mode in the ImeConversionMode enumeration that
        //     specifies fixed mode.
        Fixed = 0x0800,
        //
        // Summary:
        //     Specifies that an IME conversion mode does not matter.
        DoNotCare = unchecked((int)0x80000000),
        //
        // Summary:
        //     May be used as a convenient synonym for Native, for readability.
        Hiragana = Native,
        //
        // Summary:
        //     May be used as a convenient synonym for Native | Katakana | FullShape, for readability.
        FullWidthKatakana = Native | Katakana | FullShape,
        //
        // Summary:
        //     May be used as a convenient synonym for Native | Katakana, for readability.
        HalfWidthKatakana = Native | Katakana,
        //
        // Summary:
        //     May be used as a convenient synonym for Alphanumeric | FullShape, for readability.
        FullWidthAlphaNumeric = Alphanumeric | FullShape,
        //
        // Summary:
        //     May be used as a convenient synonym for Alphanumeric, for readability.
        HalfWidthAlphaNumeric = Alphanumeric,
    }
    
    // Summary:
    //     Specifies the sentence mode of an input method editor (IME).
    [System.Flags]
    public enum ImeSentenceMode
    {
        // Summary:
        //     Unspecified IME sentence mode.
        None = 0,
        //
        // Summary:
        //     Specifies IME sentence mode in which a sentence can be broken into clauses
        //     in order to convert the sentence, and each clause can be converted separately.
        PluralClause = 0x0001,
        //
        // Summary:
        //     Specifies IME sentence mode in which an input sentence is converted as a single
        //     conversion.
        SingleConversion = 0x0002,
        //
        // Summary:
        //     Specifies that the IME should determine the sentence mode automatically, based
        //     on the input text.
        Automatic = 0x0004,
        //
        // Summary:
        //     Specifies the phrase prediction sentence mode.
        PhrasePrediction = 0x0008,
        //
        // Summary:
        //     Specifies the conversation sentence mode. This might be an optimized mode
        //     for the IME to accelerate some functions for chat and instant messaging.
        Conversation = 0x0010,
        //
        // Summary:
        //     Specifies that the IME sentence mode does not matter.
        DoNotCare = unchecked((int)0x80000000),
        //
        // Summary:
        //     May be used as a convenient synonym for PhrasePrediction, for readability.
        General = PhrasePrediction,
        //
        // Summary:
        //     May be used as a convenient synonym for PluralClause, for readability.
        BiasForNames = PluralClause,
        //
        // Summary:
        //     May be used as a convenient synonym for Conversation, for readability.
        BiasForSpeech = Conversation,
        //
        // Summary:
        //     May be used as a convenient synonym for None, for readability.
        NoConversion = None,
    }
    
    // Summary:
    //     Indicates Part of Speech if a user dictionary word is registered by the RegisterWord
    //     method.
    [System.Flags]
    public enum ImeUserDictionaryWordPartOfSpeech
    {
        // Summary:
        //     Undefined (uses Japanese_Undefined).
        Undefined = 0,
        //
        // Summary:
        //     Undefined.
        Japanese_Undefined = 0x0000,
        //
        // Summary:
        //     Noun.
        Japanese_MeishiFutsu = 0x0064,
        //
        // Summary:
        //     SAHEN verb.
        Japanese_MeishiSahen = 0x0065,
        //
        // Summary:
        //     ZAHEN verb.
        Japanese_MeishiZahen = 0x0066,
        //
        // Summary:
        //     Adjective.
        Japanese_MeishiKeiyoudoushi = 0x0067,
        //
        // Summary:
        //     Out of words.
        Japanese_Hukushimeishi = 0x0068,
        //
        // Summary:
        //     Out of words.
        Japanese_MeisaKeidou = 0x0069,
        //
        // Summary:
        //     Personal name.
        Japanese_Jinmei = 0x006a,
        //
        // Summary:
        //     Surname.
        Japanese_JinmeiSei = 0x006b,
        //
        // Summary:
        //     First name.
        Japanese_JinmeiMei = 0x006c,
        //
        // Summary:
        //     Place names.
        Japanese_Chimei = 0x006d,
        //
        // Summary:
        //     Nation/State.
        Japanese_ChimeiKuni = 0x006e,
        //
        // Summary:
        //     Province.
        Japanese_ChimeiKen = 0x006f,
        //
        // Summary:
        //     Region.
        Japanese_ChimeiGun = 0x0070,
        //
        // Summary:
        //     Sector of a city.
        Japanese_ChimeiKu = 0x0071,
        //
        // Summary:
        //     City.
        Japanese_ChimeiShi = 0x0072,
        //
        // Summary:
        //     Town.
        Japanese_ChimeiMachi = 0x0073,
        //
        // Summary:
        //     Village.
        Japanese_ChimeiMura = 0x0074,
        //
        // Summary:
        //     Station.
        Japanese_ChimeiEki = 0x0075,
        //
        // Summary:
        //     Other nouns.
        Japanese_Sonota = 0x0076,
        //
        // Summary:
        //     Other shrines or temples.
        Japanese_Shamei = 0x0077,
        //
        // Summary:
        //     Firm name.
        Japanese_Soshiki = 0x0078,
        //
        // Summary:
        //     Architecture.
        Japanese_Kenchiku = 0x0079,
        //
        // Summary:
        //     Goods.
        Japanese_Buppin = 0x007a,
        //
        // Summary:
        //     Pronouns.
        Japanese_Daimeishi = 0x007b,
        //
        // Summary:
        //     People.
        Japanese_DaimeishiNinshou = 0x007c,
        //
        // Summary:
        //     Object.
        Japanese_DaimeishiShiji = 0x007d,
        //
        // Summary:
        //     Number.
        Japanese_Kazu = 0x007e,
        //
        // Summary:
        //     Quantity.
        Japanese_KazuSuryou = 0x007f,
        //
        // Summary:
        //     Series of numbers.
        Japanese_KazuSushi = 0x0080,
        //
        // Summary:
        //     WA Row.
        Japanese_5danAwa = 0x00c8,
        //
        // Summary:
        //     KA Row.
        Japanese_5danKa = 0x00c9,
        //
        // Summary:
        //     GA Row.
        Japanese_5danGa = 0x00ca,
        //
        // Summary:
        //     SA Row.
        Japanese_5danSa = 0x00cb,
        //
        // Summary:
        //     TA Row.
        Japanese_5danTa = 0x00cc,
        //
        // Summary:
        //     NA Row.
        Japanese_5danNa = 0x00cd,
        //
        // Summary:
        //     BA Row.
        Japanese_5danBa = 0x00ce,
        //
        // Summary:
        //     MA Row.
        Japanese_5danMa = 0x00cf,
        //
        // Summary:
        //     RA Row.
        Japanese_5danRa = 0x00d0,
        //
        // Summary:
        //     U Euphony.
        Japanese_5danAwauon = 0x00d1,
        //
        // Summary:
        //     IU Acceleron.
        Japanese_5danKasokuon = 0x00d2,
        //
        // Summary:
        //     RA special (RI=RARI).
        Japanese_5danRahen = 0x00d3,
        //
        // Summary:
        //     4th class HA row.
        Japanese_4danHa = 0x00d4,
        //
        // Summary:
        //     1st class (ICHIDAN).
        Japanese_1dan = 0x00d5,
        //
        // Summary:
        //     KURU KAHEN.
        Japanese_TokushuKahen = 0x00d6,
        //
        // Summary:
        //     SURU SURU Sahen.
        Japanese_TokushuSahensuru = 0x00d7,
        //
        // Summary:
        //     SURU SA Sahen.
        Japanese_TokushuSahen = 0x00d8,
        //
        // Summary:
        //     Zahen.
        Japanese_TokushuZahen = 0x00d9,
        //
        // Summary:
        //     Nahen.
        Japanese_TokushuNahen = 0x00da,
        //
        // Summary:
        //     "KURU".
        Japanese_KuruKi = 0x00db,
        //
        // Summary:
        //     "KITA".
        Japanese_KuruKita = 0x00dc,
        //
        // Summary:
        //     "KITARA".
        Japanese_KuruKitara = 0x00dd,
        //
        // Summary:
        //     "KITARI".
        Japanese_KuruKitari = 0x00de,
        //
        // Summary:
        //     "KITAROU".
        Japanese_KuruKitarou = 0x00df,
        //
        // Summary:
        //     "KITE".
        Japanese_KuruKite = 0x00e0,
        //
        // Summary:
        //     "KUREBA".
        Japanese_KuruKureba = 0x00e1,
        //
        // Summary:
        //     "KO".
        Japanese_KuruKo = 0x00e2,
        //
        // Summary:
        //     "KOI".
        Japanese_KuruKoi = 0x00e3,
        //
        // Summary:
        //     "KOYOU".
        Japanese_KuruKoyou = 0x00e4,
        //
        // Summary:
        //     "SURU".
        Japanese_SuruSa = 0x00e5,
        //
        // Summary:
        //     "SHI".
        Japanese_SuruSi = 0x00e6,
        //
        // Summary:
        //     "SHITA".
        Japanese_SuruSita = 0x00e7,
        //
        // Summary:
        //     "SHITARA".
        Japanese_SuruSitara = 0x00e8,
        //
        // Summary:
        //     "SHITARI".
        Japanese_SuruSiatri = 0x00e9,
        //
        // Summary:
        //     "SHITAROU".
        Japanese_SuruSitarou = 0x00ea,
        //
        // Summary:
        //     "SHITE".
        Japanese_SuruSite = 0x00eb,
        //
        // Summary:
        //     "SHIYOU".
        Japanese_SuruSiyou = 0x00ec,
        //
        // Summary:
        //     "SHIREBA".
        Japanese_SuruSureba = 0x00ed,
        //
        // Summary:
        //     "SE".
        Japanese_SuruSe = 0x00ee,
        //
        // Summary:
        //     "SEYO".
        Japanese_SuruSeyo = 0x00ef,
        //
        // Summary:
        //     Adjective.
        Japanese_Keiyou = 0x012c,
        //
        // Summary:
        //     GARU.
        Japanese_KeiyouGaru = 0x012d,
        //
        // Summary:
        //     GE.
        Japanese_KeiyouGe = 0x012e,
        //
        // Summary:
        //     ME.
        Japanese_KeiyouMe = 0x012f,
        //
        // Summary:
        //     YUU.
        Japanese_KeiyouYuu = 0x0130,
        //
        // Summary:
        //     U.
        Japanese_KeiyouU = 0x0131,
        //
        // Summary:
        //     Adjectival noun.
        Japanese_Keidou = 0x0190,
        //
        // Summary:
        //     "NO".
        Japanese_KeidouNo = 0x0191,
        //
        // Summary:
        //     "TARU".
        Japanese_KeidouTaru = 0x0192,
        //
        // Summary:
        //     "GARU".
        Japanese_KeidouGaru = 0x0193,
        //
        // Summary:
        //     Adverb.
        Japanese_Fukushi = 0x01f4,
        //
        // Summary:
        //     SAHEN adverb.
        Japanese_FukushiSahen = 0x01f5,
        //
        // Summary:
        //     Adverb "NI".
        Japanese_FukushiNi = 0x01f6,
        //
        // Summary:
        //     Adverb "NANO".
        Japanese_FukushiNano = 0x01f7,
        //
        // Summary:
        //     Adverb "DA".
        Japanese_FukushiDa = 0x01f8,
        //
        // Summary:
        //     Adverb "TO".
        Japanese_FukushiTo = 0x01f9,
        //
        // Summary:
        //     Adverb "TOSURU".
        Japanese_FukushiTosuru = 0x01fa,
        //
        // Summary:
        //     Prenominal adjective.
        Japanese_Rentaishi = 0x0258,
        //
        // Summary:
        //     Demonstrative prenominal adjective.
        Japanese_RentaishiShiji = 0x0259,
        //
        // Summary:
        //     Conjunctions.
        Japanese_Setsuzokushi = 0x028a,
        //
        // Summary:
        //     Interjections.
        Japanese_Kandoushi = 0x029e,
        //
        // Summary:
        //     Prefix.
        Japanese_Settou = 0x02bc,
        //
        // Summary:
        //     Prefix (KAKU).
        Japanese_SettouKaku = 0x02bd,
        //
        // Summary:
        //     Prefix (SAI).
        Japanese_SettouSai = 0x02be,
        //
        // Summary:
        //     Prefix (FUKU).
        Japanese_SettouFuku = 0x02bf,
        //
        // Summary:
        //     Prefix (MI).
        Japanese_SettouMi = 0x02c0,
        //
        // Summary:
        //     Prefix (DAI, SHOU).
        Japanese_SettouDaishou = 0x02c1,
        //
        // Summary:
        //     Prefix (KOU, TEI).
        Japanese_SettouKoutei = 0x02c2,
        //
        // Summary:
        //     Prefix (CHOU, TAN).
        Japanese_SettouChoutan = 0x02c3,
        //
        // Summary:
        //     Prefix (SHIN, KYU).
        Japanese_SettouShinkyu = 0x02c4,
        //
        // Summary:
        //     Prefix for personal names.
        Japanese_SettouJinmei = 0x02c5,
        //
        // Summary:
        //     Prefix for place names.
        Japanese_SettouChimei = 0x02c6,
        //
        // Summary:
        //     Other prefixes.
        Japanese_SettouSonota = 0x02c7,
        //
        // Summary:
        //     Prefix for counters.
        Japanese_SettouJosushi = 0x02c8,
        //
        // Summary:
        //     O.
        Japanese_SettouTeineiO = 0x02c9,
        //
        // Summary:
        //     GO.
        Japanese_SettouTeineiGo = 0x02ca,
        //
        // Summary:
        //     ON.
        Japanese_SettouTeineiOn = 0x02cb,
        //
        // Summary:
        //     Suffix.
        Japanese_Setsubi = 0x0320,
        //
        // Summary:
        //     ~ TEKI.
        Japanese_SetsubiTeki = 0x0321,
        //
        // Summary:
        //     ~ SEI.
        Japanese_SetsubiSei = 0x0322,
        //
        // Summary:
        //     ~ KA.
        Japanese_SetsubiKa = 0x0323,
        //
        // Summary:
        //     ~ CHU.
        Japanese_SetsubiChu = 0x0324,
        //
        // Summary:
        //     ~ FU.
        Japanese_SetsubiFu = 0x0325,
        //
        // Summary:
        //     ~ RYU.
        Japanese_SetsubiRyu = 0x0326,
        //
        // Summary:
        //     ~ YOU.
        Japanese_SetsubiYou = 0x0327,
        //
        // Summary:
        //     ~ KATA.
        Japanese_SetsubiKata = 0x0328,
        //
        // Summary:
        //     ~ Tsu (noun).
        Japanese_SetsubiMeishirendaku = 0x0329,
        //
        // Summary:
        //     Suffix for personal names.
        Japanese_SetsubiJinmei = 0x032a,
        //
        // Summary:
        //     Suffix for place names.
        Japanese_SetsubiChimei = 0x032b,
        //
        // Summary:
        //     ~ countries.
        Japanese_SetsubiKuni = 0x032c,
        //
        // Summary:
        //     ~ prefecture.
        Japanese_SetsubiKen = 0x032d,
        //
        // Summary:
        //     ~ the district.
        Japanese_SetsubiGun = 0x032e,
        //
        // Summary:
        //     ~ ward.
        Japanese_SetsubiKu = 0x032f,
        //
        // Summary:
        //     ~ city.
        Japanese_SetsubiShi = 0x0330,
        //
        // Summary:
        //     ~ the town.
        Japanese_SetsubiMachi = 0x0331,
        //
        // Summary:
        //     ~ town (CHOU).
        Japanese_SetsubiChou = 0x0332,
        //
        // Summary:
        //     ~ the village.
        Japanese_SetsubiMura = 0x0333,
        //
        // Summary:
        //     ~ village (SON).
        Japanese_SetsubiSon = 0x0334,
        //
        // Summary:
        //     ~ the station.
        Japanese_SetsubiEki = 0x0335,
        //
        // Summary:
        //     Other suffixes.
        Japanese_SetsubiSonota = 0x0336,
        //
        // Summary:
        //     ~ shrines, temples, such as.
        Japanese_SetsubiShamei = 0x0337,
        //
        // Summary:
        //     ~ Corporation.
        Japanese_SetsubiSoshiki = 0x0338,
        //
        // Summary:
        //     ~ architecture, facilities.
        Japanese_SetsubiKenshiku = 0x0339,
        //
        // Summary:
        //     ~ Tsu (nominal - Continuous).
        Japanese_RenyouSetsubi = 0x033a,
        //
        // Summary:
        //     ~ Suffix counters.
        Japanese_SetsubiJosushi = 0x033b,
        //
        // Summary:
        //     ~ Suffix counters.
        Japanese_SetsubiJosushiplus = 0x033c,
        //
        // Summary:
        //     ~ Suffix counters - hours.
        Japanese_SetsubiJikan = 0x033d,
        //
        // Summary:
        //     ~ Suffix counters - times.
        Japanese_SetsubiJikanplus = 0x033e,
        //
        // Summary:
        //     ~ Suffix respectful.
        Japanese_SetsubiTeinei = 0x033f,
        //
        // Summary:
        //     ~ SAN (honorific).
        Japanese_SetsubiSan = 0x0340,
        //
        // Summary:
        //     ~ KUN (male).
        Japanese_SetsubiKun = 0x0341,
        //
        // Summary:
        //     ~ SAMA.
        Japanese_SetsubiSama = 0x0342,
        //
        // Summary:
        //     ~ DONO.
        Japanese_SetsubiDono = 0x0343,
        //
        // Summary:
        //     ~ plural.
        Japanese_SetsubiFukusu = 0x0344,
        //
        // Summary:
        //     ~ TACHI (plural).
        Japanese_SetsubiTachi = 0x0345,
        //
        // Summary:
        //     ~ RA (plural).
        Japanese_SetsubiRa = 0x0346,
        //
        // Summary:
        //     Single kanji.
        Japanese_Tankanji = 0x0384,
        //
        // Summary:
        //     Kanji with kanji.
        Japanese_TankanjiKao = 0x0385,
        //
        // Summary:
        //     Idiomatic phrase.
        Japanese_Kanyouku = 0x0386,
        //
        // Summary:
        //     Independence language.
        Japanese_Dokuritsugo = 0x0387,
        //
        // Summary:
        //     Ateji (or the word that cannot determine the meaning).
        Japanese_Futeigo = 0x0388,
        //
        // Summary:
        //     Symbols for (arrows and triangles).
        Japanese_Kigou = 0x0389,
        //
        // Summary:
        //     English words.
        Japanese_Eiji = 0x038a,
        //
        // Summary:
        //     Kuten.
        Japanese_Kuten = 0x038b,
        //
        // Summary:
        //     Touten.
        Japanese_Touten = 0x038c,
        //
        // Summary:
        //     Unsyllabified kanji.
        Japanese_Kanji = 0x038d,
        //
        // Summary:
        //     “.
        Japanese_Openbrace = 0x038e,
        //
        // Summary:
        //     ”.
        Japanese_Closebrace = 0x038f,
        //
        // Summary:
        //     For some words which are hard to decide the pronunciation.
        Japanese_YokuseiTango = 0x0390,
    }
    
    //Summary:
    //    Represents the method that handles input method events.
    public delegate void InputMethodEventHandler(object sender, InputMethodEventArgs e);
    
    // Summary:
    //     Specifies the input platform.
    public enum InputPlatform
    {
        // Summary:
        //     User32Only.
        User32Only,
        //
        // Summary:
        //     TextServicesFramework.
        TextServicesFramework,
        //
        // Summary:
        //     ExtendedTsfService.
        ExtendedTsfService,
        //
        // Summary:
        //     InputMethodManager.
        InputMethodManager,
        //
        // Summary:
        //     Other.
        Other,
        //
        // Summary:
        //     ActiveInputMethodManager.
        ActiveInputMethodManager = ExtendedTsfService,
    }
    
    // Summary:
    //     Alignment of the language bar can be set by calling LanguageBar.Move(LanguageBarAlignment.XXXX).
    public enum LanguageBarAlignment
    {
        // Summary:
        //     No alignment.
        None = 0,
        //
        // Summary:
        //     Move LanguageBar the edge of work area's bottom left corner.
        BottomLeft,
        //
        // Summary:
        //     Move LanguageBar the edge of work area's bottom right corner.
        BottomRight,
        //
        // Summary:
        //     Move LanguageBar the edge of work area's top left corner.
        TopLeft,
        //
        // Summary:
        //     Move LanguageBar the edge of work area's top right corner.
        TopRight
    }
    
    // Summary:
    //     Language bar item IDs.
    public enum LanguageBarItemId
    {
        /// <summary>
        /// None is the only named member. Values cast from other integers are still valid
        /// instances, but they have no name.
        /// </summary>
        None = 0,
    }
    
    // Summary:
    //     Specifies the language bar state.
    public enum LanguageBarState
    {
        // Summary:
        //     The language bar is in an unknown state.
        None = 0,
        //
        // Summary:
        //     The language bar is floating.
        Floating = 1,
        //
        // Summary:
        //     The language bar is minimized.
        Minimized = 2,
        //
        // Summary:
        //     The language bar is hidden.
        Hidden = 3,
    }
}
