using ImeAutoInternal;

namespace MS.Internal.Mita.Input
{
	/// <summary>
	/// Represents a word possessed by the IME's dictionary.
	/// </summary>
	public struct ImeUserDictionaryWord
	{
		/// <summary>
		/// Copies the fields of the native record into this word.
		/// </summary>
		internal ImeUserDictionaryWord( NativeMethods.IA_DICTIONARYWORD word )
		{
			ReadingText = word.szReading;
			DisplayText = word.szDisplay;
			PartOfSpeech = word.lPartOfSpeech;
			Comment = word.szComment;
		}

		/// <summary>
		/// Test if a specified word and this instance are equal.
		/// </summary>
		/// <param name="word">Word to be compared with this instance.</param>
		/// <returns>Returns true if the objects are equal, otherwise returns false.</returns>
		public bool Equals( ImeUserDictionaryWord word )
		{
			// Readings and display texts are compared ignoring case with the invariant culture,
			// and part of speech must match exactly; Comment takes no part, so words differing
			// only in comment count as equal.
			if( string.Compare( ReadingText, word.ReadingText, true, System.Globalization.CultureInfo.InvariantCulture ) == 0 &&
				string.Compare( DisplayText, word.DisplayText, true, System.Globalization.CultureInfo.InvariantCulture ) == 0 &&
				PartOfSpeech == word.PartOfSpeech )
			{ return true; }
			else{ return false; }
		}

		/// <summary>
		/// Specifies a reading.
		/// </summary>
		public string ReadingText;
		/// <summary>
		/// Specifies a display text.
		/// </summary>
		public string DisplayText;
		/// <summary>
		/// Specifies a part of speach.
		/// </summary>
		public int PartOfSpeech;
		/// <summary>
		/// Specifies a comment.
		/// </summary>
		public string Comment;
	}

}
