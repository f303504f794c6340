/*
 * Drives the IME library through InputMethod objects bound to the focused edit control of a
 * desktop described by a text file, then checks what the library reports. The static constructor
 * seeds copies of the registry once per run and points Mono and SystemRoot at them. Each test's
 * constructor copies the example desktop file to a new temp path, publishes that path in
 * MITA_DESKTOP and then reads the focused element. Dispose deletes the copy. Because the tests are
 * in the Desktop collection, they do not run at the same time as one another.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Input;
using Microsoft.Win32;
using Xunit;

namespace Mita.Tests
{
    /// <summary>
    /// The IME library (MS.Internal.Mita.Input) on the stand-in IME host, over the example's desktop
    /// file: a focused edit control (101), the language bar, an English keyboard and a Japanese IME
    /// profile, a small system dictionary, two language bar items.
    /// </summary>
    [Collection("Desktop")]
    public class ImeTests : IDisposable
    {
        /// <summary>
        /// This static field initialiser runs before the static constructor body, so Root is
        /// already set when that body copies the registry.
        /// </summary>
        static readonly string Root = FindRoot();
        readonly string desktop;
        readonly UIObject edit;

        static ImeTests()
        {
            // Mono's registry: the machine store from MONO_REGISTRY_PATH, the user store from $HOME.
            string reg = Path.Combine(Path.GetTempPath(), "mita-ime-registry");
            // Overwrite is true, so each run starts from the seeded values even if an earlier run
            // changed its copy; the layout test deletes and recreates Substitutes.
            CopyTree(Path.Combine(Root, "stubs/registry"), reg, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", reg);
            // SystemRoot points into the same copy, so files the library looks up under the
            // Windows folder come from the seeded tree.
            Environment.SetEnvironmentVariable("SystemRoot", Path.Combine(reg, "Windows"));
            CopyTree(Path.Combine(Root, "stubs/registry/CurrentUser"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".mono/registry/CurrentUser"), true);
        }

        public ImeTests()
        {
            // A fresh file per test: the IME host starts afresh for another desktop file.
            desktop = Path.Combine(Path.GetTempPath(), "mita-ime-" + Guid.NewGuid().ToString("N") + ".txt");
            File.Copy(Path.Combine(Root, "001_MS/example/desktop.txt"), desktop);
            Environment.SetEnvironmentVariable("MITA_DESKTOP", desktop);
            // This is read only after MITA_DESKTOP is set, so it refers to the focused control in
            // this test's own copy.
            edit = UIObject.Focused;
        }

        public void Dispose()
        {
            // Only the desktop copy is removed; the registry copies made by the static constructor
            // remain for the whole run.
            File.Delete(desktop);
        }

        /// <summary>
        /// Climbs parent folders until one contains stubs/registry. The trailing '/' is trimmed
        /// first, because otherwise GetDirectoryName would return the same folder: for example
        /// "/a/b/bin/" becomes "/a/b/bin" and then "/a/b".
        /// </summary>
        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs/registry")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        /// <summary>
        /// Copies every file below from into to and keeps its relative path. Substring(from.Length
        /// + 1) drops from and the separator after it, so from "/r/reg" and file "/r/reg/x/y" give
        /// "x/y". Folders are created as needed; with overwrite false, existing targets are kept.
        /// </summary>
        static void CopyTree(string from, string to, bool overwrite)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (overwrite || !File.Exists(target))
                    File.Copy(file, target, true);
            }
        }

        /// <summary>An InputMethod on the edit control in DirectDrive, attached to the Vista Japanese IME.</summary>
        InputMethod DirectDrive()
        {
            InputMethod ime = new InputMethod(edit);
            // Set before Activate, because the behaviour cannot be changed afterwards, as
            // BindsAndActivatesInBothBehaviours shows with NotImplementedException.
            ime.Behavior = ExecutionBehavior.DirectDrive;
            ime.Activate(MicrosoftIme.JapaneseMicrosoftImeLonghorn, true);
            // Its finalizer reads the control's handle, which goes with this test's desktop file.
            GC.SuppressFinalize(ime);
            return ime;
        }

        [Fact]
        public void BindsAndActivatesInBothBehaviours()
        {
            // Binding to the default Japanese IME makes a TSF text service current, not an IMM32
            // IME.
            InputMethod ime = new InputMethod(edit, MicrosoftIme.JapaneseDefaultIme, true, ImeConversionMode.Hiragana);
            Assert.True(ime.IsTsfTextService);
            Assert.False(ime.IsImm32Ime);
            // Handle 0 selects the plain English layout, so the control loses its text service;
            // activating the profile GUID brings the text service back.
            ime.Activate(new IntPtr(0));
            Assert.False(KeyboardLayout.IsTsfTextService(edit));
            ime.Activate(new Guid("{A76C93D9-5523-4E90-AAFA-4DB112F9AC76}"));
            Assert.True(KeyboardLayout.IsTsfTextService(edit));

            InputMethod direct = DirectDrive();
            Assert.Equal(InputPlatform.TextServicesFramework, direct.InputPlatform);
            Assert.True(direct.ImeOn);
            Assert.Throws<NotImplementedException>(() => direct.Behavior = ExecutionBehavior.RegularProgrammatic);
        }

        [Fact]
        public void DirectDriveTakesOnlyTheImesTheSharedInterfaceKnows()
        {
            InputMethod ime = new InputMethod(edit);
            ime.Behavior = ExecutionBehavior.DirectDrive;
            // JapaneseDefaultIme is refused in DirectDrive, and so is the Korean IME below;
            // JapaneseMicrosoftImeLonghorn is the one accepted here.
            Assert.Throws<ApplicationException>(() => ime.Activate(MicrosoftIme.JapaneseDefaultIme));
            // A failed initialisation is tried again, and another IME is initialised anew.
            ime.Activate(MicrosoftIme.JapaneseMicrosoftImeLonghorn);
            // Suppressed only after initialisation succeeds, for the reason given in
            // DirectDrive().
            GC.SuppressFinalize(ime);
            Assert.Throws<ApplicationException>(() => ime.Activate(MicrosoftIme.KoreanMicrosoftImeLonghorn));
            Assert.Throws<ArgumentOutOfRangeException>(() => new InputMethod(edit, MicrosoftIme.Null));
        }

        [Fact]
        public void SetsImeOnConversionSentenceModeAndPlatform()
        {
            InputMethod ime = new InputMethod(edit, MicrosoftIme.JapaneseDefaultIme);
            // Bound without the third argument, the IME starts closed.
            Assert.False(ime.ImeOn);
            ime.ImeOn = true;
            ime.ImeConversionMode = ImeConversionMode.FullWidthKatakana | ImeConversionMode.Roman;
            ime.ImeSentenceMode = ImeSentenceMode.Conversation;
            Assert.True(ime.ImeOn);
            Assert.Equal(ImeConversionMode.FullWidthKatakana | ImeConversionMode.Roman, ime.ImeConversionMode);
            Assert.Equal(ImeSentenceMode.BiasForSpeech, ime.ImeSentenceMode);
            Assert.Equal(InputPlatform.TextServicesFramework, ime.InputPlatform);
            // The platform follows the active IME and cannot be set.
            Assert.Throws<InvalidOperationException>(() => ime.InputPlatform = InputPlatform.Other);

            // With FullWidthKatakana in the mode, the roman keys "kana" compose to katakana rather
            // than hiragana.
            ime.SendKeys("kana");
            Assert.Equal("カナ", ime.Composition.Text);
        }

        [Fact]
        public void InputPlatformWithoutTsfComesFromTheImmRegistryValue()
        {
            // The English keyboard is no text service; LoadIMM = 1 in the seeded registry.
            Assert.Equal(InputPlatform.InputMethodManager, new InputMethod(edit).InputPlatform);
        }

        [Fact]
        public void TypesComposesConvertsCommitsAndReconverts()
        {
            InputMethod ime = new InputMethod(edit, MicrosoftIme.JapaneseDefaultIme, true);
            // The roman keys "nihongo" give four kana, so the caret is at index 4, after the last
            // one.
            ime.SendKeys("nihongo");
            // The same Composition object is read after each step below, and it shows the IME's
            // current state each time.
            Composition composition = ime.Composition;
            Assert.Equal("にほんご", composition.Text);
            Assert.Equal("にほんご", composition.ReadingText);
            Assert.Equal(1, composition.Clauses.Count);
            Assert.Equal(ClauseStatus.Input, composition.Clauses[0].Status);
            Assert.Equal(4, composition.Caret.CharIndex);

            // Conversion splits the text into the clauses 日本 and 語, with 語 starting at character
            // 2. The first clause is both the selected one and the target.
            ime.Convert();
            Assert.Equal("日本語", composition.Text);
            Assert.Equal(2, composition.Clauses.Count);
            Assert.Equal("語", composition.Clauses[1].Text);
            Assert.Equal("ご", composition.Clauses[1].ReadingText);
            Assert.Equal(2, composition.Clauses[1].StartCP);
            Assert.Equal(0, composition.Clauses.SelectedIndex);
            Assert.Equal(ClauseStatus.TargetConverted, composition.Clauses[0].Status);
            Assert.Equal(ClauseStatus.Converted, composition.Clauses[1].Status);

            // Committing empties the composition and puts the text into the edit control, which
            // the test reads through its Name.
            ime.FinalizeComposition();
            Assert.True(composition.IsEmpty);
            Assert.Equal("日本語", edit.Name);

            // Reconversion takes the committed text back into a composition, so the control is
            // empty until Enter commits it again.
            ime.Reconvert();
            Assert.Equal("日本語", composition.Text);
            Assert.Equal("", edit.Name);
            ime.SendKeys("{ENTER}");
            Assert.Equal("日本語", edit.Name);
        }

        /// <summary>The shared interface's clause attributes map to the statuses the typing test sees.</summary>
        [Fact]
        public void ClauseStatusesMapTheSameInDirectDrive()
        {
            InputMethod ime = DirectDrive();
            ime.SendKeys("nihongo");
            Assert.Equal(ClauseStatus.Input, ime.Composition.Clauses[0].Status);
            // The rectangles fit 16 pixels per character from x 114. Four kana give a width of 64,
            // the three converted characters give 48, and clause 1 starts at 114 + 2 × 16 = 146
            // with a width of 16.
            Assert.Equal(new Rectangle(114, 130, 64, 30), ime.Composition.Clauses[0].BoundingRectangle);
            ime.Convert();
            Assert.Equal(ClauseStatus.TargetConverted, ime.Composition.Clauses[0].Status);
            Assert.Equal(ClauseStatus.Converted, ime.Composition.Clauses[1].Status);
            Assert.Equal(2, ime.Composition.Clauses[1].StartCP);
            Assert.Equal(new Rectangle(114, 130, 48, 30), ime.Composition.BoundingRectangle);
            Assert.Equal(new Rectangle(146, 130, 16, 30), ime.Composition.Clauses[1].BoundingRectangle);
        }

        [Fact]
        public void ReadsAndSelectsCandidates()
        {
            InputMethod ime = new InputMethod(edit, MicrosoftIme.JapaneseDefaultIme, true);
            // The trailing space in "nihon " converts the input, and afterwards a candidate window
            // exists, as CandidateWindow.Current shows.
            ime.SendKeys("nihon ");
            CandidateWindow window = ime.GetCandidateWindow();
            CandidateItems items = window.Items;
            Assert.NotNull(CandidateWindow.Current);
            Assert.Equal(3, items.Count);
            Assert.Equal(1, items.SelectedIndex);
            Assert.Equal(2, items.Find("にほん"));

            window.SelectItem("二本");
            // Selecting by text updates SelectedIndex on the items object read earlier and
            // replaces the composition text.
            Assert.Equal(2, items.SelectedIndex);
            Assert.Equal("二本", ime.Composition.Text);
            Rectangle first = items[0].BoundingRectangle;
            Assert.True(window.BoundingRectangle.Contains(first));
            // Clicking the first item's rectangle, which lies inside the window, selects that
            // candidate.
            items[0].Click();
            Assert.Equal("日本", ime.Composition.Text);
            // Text that is not among the candidates throws.
            Assert.Throws<ApplicationException>(() => window.SelectItem("本"));
        }

        [Fact]
        public void ListsActivatesLoadsAndEnablesKeyboardLayouts()
        {
            // Three layouts are known, and only one of them, US, is enabled.
            Assert.Equal(3, KeyboardLayout.AllLayouts.Count);
            KeyboardLayoutItem us = KeyboardLayout.EnabledLayouts[0];
            Assert.Equal(1, KeyboardLayout.EnabledLayouts.Count);
            Assert.Equal("US", us.LocalizedName);
            Assert.Equal("00000409", us.InternalKeyboardLayoutName);
            Assert.Equal("00000409", us.InternalPreloadValue);
            // Before any IME is bound, US is the layout current on the edit control.
            Assert.True(us.Equals(KeyboardLayout.GetCurrentLayout(edit)));
            KeyboardLayout.Activate(edit, "US");

            // Binding the Japanese IME switches the control to its TSF profile; GetCurrentLayout
            // then returns null.
            new InputMethod(edit, MicrosoftIme.JapaneseDefaultIme);
            Assert.False(KeyboardLayout.IsImm32Ime(edit));
            KeyboardLayoutItem tsf = KeyboardLayout.GetCurrentTsfLayout(edit);
            Assert.Equal("Microsoft IME", tsf.Name);
            // Its layout 00000411 is listed in Preload; Substitutes maps the ID 00000411 to e0010411.
            Assert.Equal("00000411", tsf.InternalPreloadValue);
            Assert.Null(KeyboardLayout.GetCurrentLayout(edit));
            // A user store without Substitutes: the preload value comes from Preload alone.
            Registry.CurrentUser.DeleteSubKeyTree(@"Keyboard Layout\Substitutes");
            // Restored in finally so the user store keeps the Substitutes value the later steps
            // and the next runs expect, even when the assertion fails.
            try
            {
                Assert.Equal("00000411", KeyboardLayout.GetCurrentTsfLayout(edit).InternalPreloadValue);
            }
            finally
            {
                Registry.CurrentUser.CreateSubKey(@"Keyboard Layout\Substitutes").SetValue("00000411", "e0010411");
            }

            CultureInfo japanese = new CultureInfo("ja-JP");
            KeyboardLayout.DisableKeyboard(japanese);
            Assert.False(KeyboardLayout.IsEnabledKeyboard(MicrosoftIme.JapaneseDefaultIme));
            // Load re-enables the Japanese profile, checked through its two GUIDs; unloading by
            // its layout handle disables it again.
            KeyboardLayout.Load(japanese);
            Assert.True(KeyboardLayout.IsEnabledKeyboard(japanese, new Guid("{03B5835F-F03C-411B-9CE2-AA23E1171E36}"), new Guid("{A76C93D9-5523-4E90-AAFA-4DB112F9AC76}")));
            KeyboardLayout.Unload(new IntPtr(0x04110411));
            Assert.False(KeyboardLayout.IsEnabledKeyboard(MicrosoftIme.JapaneseDefaultIme));

            // Not an IME language: the layout comes from intl.inf's [Locales].
            CultureInfo english = new CultureInfo("en-US");
            KeyboardLayout.DisableKeyboard(english);
            Assert.False(KeyboardLayout.IsEnabledKeyboard(english, "00000409"));
            KeyboardLayout.EnableKeyboard(english);
            Assert.True(KeyboardLayout.IsEnabledKeyboard(english, "00000409"));

            // A profile over e0010411, the data of Substitutes' 00000411: its preload value is that name.
            File.AppendAllText(desktop, "profile 0411 e0010411 e0010411 {03B5835F-F03C-411B-9CE2-AA23E1171E36} {A76C93D9-5523-4E90-AAFA-4DB112F9AC77} 1 MS-IME\n");
            // This profile GUID differs from the Japanese one only in its last digit.
            new InputMethod(edit).Activate(new Guid("{A76C93D9-5523-4E90-AAFA-4DB112F9AC77}"));
            Assert.Equal("00000411", KeyboardLayout.GetCurrentTsfLayout(edit).InternalPreloadValue);
        }

        [Fact]
        public void DrivesTheLanguageBar()
        {
            Assert.True(LanguageBar.Visible);
            Assert.Equal(LanguageBarState.Floating, LanguageBar.State);
            Assert.Equal(new Rectangle(600, 700, 160, 24), LanguageBar.BoundingRectangle);
            // Move changes only the position and keeps the 160 × 24 size; the TopLeft alignment
            // puts the bar at 0,0.
            LanguageBar.Move(10, 20);
            Assert.Equal(new Rectangle(10, 20, 160, 24), LanguageBar.BoundingRectangle);
            LanguageBar.Move(LanguageBarAlignment.TopLeft);
            Assert.Equal(new Point(0, 0), LanguageBar.BoundingRectangle.Location);
            // Moved back to 10,20 so the item rectangles below are fixed: item 0 at 14,22 lies 4
            // and 2 pixels inside the bar.
            LanguageBar.Move(10, 20);

            LanguageBarItems items = LanguageBar.Items;
            Assert.Equal(2, items.Count);
            Assert.Equal(1, items.Find("Help"));
            Assert.Equal("あ", items[0].Text);
            Assert.Equal(new Rectangle(14, 22, 24, 20), items[0].BoundingRectangle);
            Assert.Null(LanguageBar.GetCurrentMenu());
            // Clicking the first item opens its menu; clicking one of that menu's items closes it
            // again.
            items[0].Click();
            LanguageBarMenu menu = LanguageBar.GetCurrentMenu();
            Assert.Equal(3, menu.Items.Count);
            Assert.Equal("カタカナ", menu.Items[1].Text);
            menu.Items[1].Click();
            Assert.Null(LanguageBar.GetCurrentMenu());

            // The hidden item is read back through a fresh Items list. Hiding the whole bar makes
            // every item report itself as invisible as well.
            items[1].Visible = false;
            Assert.False(LanguageBar.Items[1].Visible);
            LanguageBar.State = LanguageBarState.Hidden;
            Assert.Equal(LanguageBarState.Hidden, LanguageBar.State);
            Assert.False(LanguageBar.Items[0].Visible);
        }

        [Fact]
        public void UserDictionaryTakesItsLanguageFromMonosOneUsLayout()
        {
            // The English keyboard is Mono's "US" layout (handle 0, invariant culture): language 0
            // has no IME ProgID in the registry.
            Assert.Throws<NotSupportedException>(() => new InputMethod(edit).ImeUserDictionary);
            // With the Japanese IME active the current layout is not among Mono's input languages.
            InputMethod ime = new InputMethod(edit, MicrosoftIme.JapaneseDefaultIme);
            Assert.Throws<ApplicationException>(() => ime.ImeUserDictionary);
        }

        [Fact]
        public void ClearsImeLearningAndResetsPropertiesInDirectDrive()
        {
            // Choosing 二本 and committing teaches the IME to offer it first for "nihon". After
            // ClearImeLearning, the same keys convert to 日本 again.
            InputMethod ime = DirectDrive();
            ime.SendKeys("nihon");
            ime.Convert();
            ime.GetCandidateWindow().SelectItem("二本");
            ime.FinalizeComposition();
            ime.SendKeys("nihon");
            ime.Convert();
            Assert.Equal("二本", ime.Composition.Text);     // learned
            ime.ClearImeLearning();
            ime.FinalizeComposition();
            ime.SendKeys("nihon");
            ime.Convert();
            Assert.Equal("日本", ime.Composition.Text);

            ime.ImeConversionMode = ImeConversionMode.Alphanumeric;
            // Resetting drops the Alphanumeric mode and restores the default of hiragana, full
            // shape and roman input.
            ime.ResetImePropertySetting();
            Assert.Equal(ImeConversionMode.Hiragana | ImeConversionMode.FullShape | ImeConversionMode.Roman, ime.ImeConversionMode);
        }
    }
}
