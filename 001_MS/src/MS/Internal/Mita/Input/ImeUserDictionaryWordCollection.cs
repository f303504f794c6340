using System;
using System.Collections;
using ImeAutoInternal;

namespace MS.Internal.Mita.Input
{
	/// <summary>
	/// Represents a collection of words possessed by IME dictionary.
	/// </summary>
	public class ImeUserDictionaryWordCollection
	{
		/// <summary>
		/// Initializes a new instance of the ImeUserDictionaryWordCollection class.
		/// </summary>
		internal ImeUserDictionaryWordCollection()
		{
			wordCollection = new ArrayList();
			if( wordCollection == null )
			{ throw new ApplicationException( "Failed on ImeUserDictionaryWordCollection.ImeUserDictionaryWordCollection" ); }
		}

		/// <summary>
		/// Gets the number of words.
		/// </summary>
		public int Count
		{
			get
			{
				return wordCollection.Count;
			}
		}

		/// <summary>
		/// Gets the specified work.
		/// </summary>
		public ImeUserDictionaryWord this[int index]
		{
			get
			{
				// Valid indexes are 0 to Count - 1; an out-of-range index throws.
				if( index < 0 || wordCollection.Count <= index )
				{ throw new ArgumentOutOfRangeException( "The index is out of range." ); }
				return (ImeUserDictionaryWord)wordCollection[index];
			}
		}

		/// <summary>
		/// Finds a specified word and returns the index.
		/// </summary>
		/// <returns>Returns the index if found, otherwise returns a negative value.</returns>
		public int Find( ImeUserDictionaryWord word )
		{
			for( int i = 0; i < wordCollection.Count; i++ )
			{
				ImeUserDictionaryWord wRef = (ImeUserDictionaryWord)wordCollection[i];
				// Uses ImeUserDictionaryWord.Equals, so matching ignores case and the comment.
				if( word.Equals( wRef ) ){ return i; }
			}
			return -1;
		}

		/// <summary>
		/// Adds a new word.
		/// </summary>
		public void Add( ImeUserDictionaryWord word )
		{
			// Duplicates are dropped without an error, so the list holds at most one of each
			// matching word.
			int index = Find( word );
			if( index < 0 )
			{
				wordCollection.Add( word );
			}
		}

		/// <summary>
		/// Removes the specified word.
		/// </summary>
		public void Remove( ImeUserDictionaryWord word )
		{
			int index = Find( word );
			if( index >= 0 ) 
			{
				wordCollection.RemoveAt( index );
			}
		}

		/// <summary>
		/// Removes all words.
		/// </summary>
		public void RemoveAll()
		{
			wordCollection.Clear();
		}

		ArrayList wordCollection;
	}

}
