using System;
using System.Windows.Automation;
using Microsoft.Win32;
using MS.Internal.Mita.Foundation;
using ImeAutoInternal;

namespace MS.Internal.Mita.Input
{
	/// <summary>
	/// Represents an IMEs dictionary (IME user dictionary).
	/// </summary>
	public class ImeUserDictionary
	{
		/// <summary>
		/// Initializes a new instance of the ImeUserDictionary class.
		/// </summary>
		internal ImeUserDictionary( UIObject uiObject )
		{
			if( uiObject == null ){ throw new ArgumentNullException( "uiObject" ); }

			// obtain IME window handle
			IntPtr handle = new IntPtr( (int)uiObject.AutomationElement.GetCurrentPropertyValue( AutomationElement.NativeWindowHandleProperty ) );
			if( handle == IntPtr.Zero ){ throw new ApplicationException( "Failed on ImeUserDictionary.ImeUserDictionary" ); }

			// obtain IME class ID from the current keyboard layout (supported mainly with Japanese IME at this time)
			KeyboardLayoutItem layout = KeyboardLayout.GetCurrentLayout( uiObject );
			if( layout != null )
			{
				IntPtr hkl = layout.HKL;
				// The low 16 bits of the HKL hold the language ID, e.g. 0x04110411 & 0xFFFF gives
				// 0x0411 (Japanese).
				clsidIme = CLSIDFromLANGID( (short)( (int)hkl & 0xFFFF ) );
				// An empty GUID means no IME class was found under the registry for this language,
				// so the dictionary cannot be used.
				if( clsidIme == Guid.Empty )
				{ throw new NotSupportedException( "Failed on ImeUserDictionary.ImeUserDictionary" ); }
			}
			else{ throw new ApplicationException( "Failed on ImeUserDictionary.ImeUserDictionary" ); }
		}

		/// <summary>
		/// Gets an object that contains words possessed by IME dictionary.
		/// (Does not reflect the latest state unless this method is called.
		/// Make reload if the updated dictionary is required to be referred).
		/// </summary>
		public ImeUserDictionaryWordCollection Words
		{
			get
			{
				// Reloads from the IME every time, so the returned collection is the same object,
				// cleared and refilled.
				LoadWords();
				return wordCollection;
			}
		}

		/// <summary>
		/// Registers a word to the IME's dictionary.
		/// </summary>
		/// <param name="word">Word to be registered.</param>
		public void RegisterWord( ImeUserDictionaryWord word )
		{
			// Loads only once; later changes made outside this object are not seen until Words is
			// read again.
			if( wordCollection == null ){ LoadWords(); }
			int index = wordCollection.Find( word );
			if( index < 0 )
			{
				NativeMethods.IA_DICTIONARYINFO dinfo = new NativeMethods.IA_DICTIONARYINFO();
				// Both the cached list and the IME are only updated if the native call succeeds,
				// keeping them in step.
				dinfo.clsid = new System.Guid( clsidIme.ToString() );
				dinfo.szFilePath = "";

				NativeMethods.IA_DICTIONARYWORD dword = new NativeMethods.IA_DICTIONARYWORD();
				dword.szReading = word.ReadingText;
				dword.szDisplay = word.DisplayText;
				dword.lPartOfSpeech = word.PartOfSpeech;
				dword.szComment = word.Comment;

				// Registering a word that Find already matches throws instead of calling the IME.
				if( NativeMethods.IaRegisterImeDictionaryWord( ref dinfo, ref dword ) )
				{
					wordCollection.Add( word );
				}
				else{ throw new ApplicationException( "Failed on ImeUserDictionary.RegisterWord" ); }
			}
			else{ throw new ApplicationException( "Failed on ImeUserDictionary.RegisterWord (the word already exists)" ); }
		}

		/// <summary>
		/// Unregisters a word from the IME's dictionary.
		/// </summary>
		/// <param name="word">Word to be unregistered.</param>
		public void UnregisterWord( ImeUserDictionaryWord word )
		{
			if( wordCollection == null ){ LoadWords(); }
			int index = wordCollection.Find( word );
			if( index >= 0 )
			{
				NativeMethods.IA_DICTIONARYINFO dinfo = new NativeMethods.IA_DICTIONARYINFO();
				dinfo.clsid = new System.Guid( clsidIme.ToString() );
				dinfo.szFilePath = "";

				NativeMethods.IA_DICTIONARYWORD dword = new NativeMethods.IA_DICTIONARYWORD();
				dword.szReading = word.ReadingText;
				dword.szDisplay = word.DisplayText;
				dword.lPartOfSpeech = word.PartOfSpeech;
				dword.szComment = word.Comment;

				// The word is matched by reading, display text and part of speech; the comment is
				// ignored for matching.
				if( NativeMethods.IaUnregisterImeDictionaryWord( ref dinfo, ref dword ) )
				{
					wordCollection.Remove( word );
				}
				else{ throw new ApplicationException( "Failed on ImeUserDictionary.UnregisterWord" ); }
			}
			else{ throw new ApplicationException( "Failed on ImeUserDictionary.UnregisterWord (the word not found)" ); }
		}

		/// <summary>
		/// Unregisters all words from the IME's dictionary.
		/// </summary>
		public void UnregisterAllWords()
		{
			// Loads the words first when none are loaded yet, as the other word methods do.
			if( wordCollection == null ){ LoadWords(); }
			if( wordCollection != null && wordCollection.Count > 0 )
			{
				// Always removes index 0, because each successful unregister shifts the remaining
				// words down; the count is taken before the loop since Count shrinks.
				for( int count = wordCollection.Count, removed = 0; removed < count; removed++ )
				{ UnregisterWord( wordCollection[0] ); }
			}
		}

		/// <summary>
		/// Obtains the index of the specified word in the IME's dictionary.
		/// </summary>
		/// <param name="word">Word to obtain the index.</param>
		/// <returns>Returns the index of the specified word, if not found returns a negative value.</returns>
		public int FindWord( ImeUserDictionaryWord word )
		{
			if( wordCollection == null ){ LoadWords(); }
			return wordCollection.Find( word );
		}

		private void LoadWords()
		{
			if( wordCollection == null ){ wordCollection = new ImeUserDictionaryWordCollection(); }
			else{ wordCollection.RemoveAll(); }
			// Loads through the native API in two steps: first the count, then a buffer of that
			// size.
			if( wordCollection != null )
			{
				NativeMethods.IA_DICTIONARYINFO dictionaryInfo = new NativeMethods.IA_DICTIONARYINFO(); // parameter 1
				dictionaryInfo.clsid = new System.Guid( clsidIme.ToString() );
				dictionaryInfo.szFilePath = "";

				// get the count of dictionary records
				// parameter 2 (obtain the count of words)
				int wordCount = 0;

				// call function to obtain the count of words
				if( NativeMethods.IaGetImeDictionaryWordCount( ref dictionaryInfo, out wordCount ) )
				{
					// get Word data on content of the user dictionary
					// parameter 2
					if( wordCount > 0 )
					{
						// fetched may come back smaller than wordCount, so only the first fetched
						// entries are read.
						NativeMethods.IA_DICTIONARYWORD[] dictionaryWords = new NativeMethods.IA_DICTIONARYWORD[wordCount];

						// parameter 4 (a property that stores how many words could have actually been obtained)
						int fetched = 0;

						// call function to obtain words
						if( NativeMethods.IaGetImeDictionaryWords( ref dictionaryInfo,
							dictionaryWords, wordCount, out fetched ) )
						{
							// A count of zero leaves the collection empty without requesting any
							// words.
							for( int i = 0; i < fetched; i++ )
							{
								ImeUserDictionaryWord word = new ImeUserDictionaryWord( dictionaryWords[i] );
								wordCollection.Add( word );
							}
						}
						else{ throw new ApplicationException( "Failed on ImeUserDictionary.LoadWords" ); }
					}				
				}
				else{ throw new ApplicationException( "Failed on ImeUserDictionary.LoadWords" ); }
			}
			else{ throw new ApplicationException( "Failed on ImeUserDictionary.LoadWords" ); }
		}

		private Guid CLSIDFromLANGID( short langid )
		{
			Guid clsidIme = Guid.Empty;			
			RegistryKey registryClasses = Registry.LocalMachine.OpenSubKey( @"SOFTWARE\Classes" );
			string subkey = "";
			// Only Japanese (0x0411) is mapped; any other language leaves subkey empty, so the
			// lookup below falls back to opening with an empty name.
			switch( langid )
			{
				case 0x0411: // Japanese (0x0411)
					subkey = "MSIME.Japan";
					break;
			}

			RegistryKey registrySrcIme = registryClasses.OpenSubKey( subkey );
			if( registrySrcIme != null )
			{
				// Follows the version-independent ProgID through CurVer to the versioned ProgID,
				// whose CLSID default value gives the class ID.
				RegistryKey registryCurVer = registrySrcIme.OpenSubKey( "CurVer" );
				if( registryCurVer != null )
				{
					string nameValue = (string)registryCurVer.GetValue( "" );
					registrySrcIme = registryClasses.OpenSubKey( nameValue );
					if( registrySrcIme != null )
					{
						RegistryKey registryClsid = registrySrcIme.OpenSubKey( "CLSID" );
						if( registryClsid != null )
						{
							string clsid = (string)registryClsid.GetValue( "" );
							// Throws FormatException if the registry value is not a valid GUID.
							clsidIme = new Guid( clsid );
						}
					}
				}
			}
			return clsidIme;
		}

		Guid clsidIme;
		ImeUserDictionaryWordCollection wordCollection;
	}
}
