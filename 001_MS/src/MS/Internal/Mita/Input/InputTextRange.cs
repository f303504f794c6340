using System.Drawing;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.Input
{
	/// <summary>
	/// Represents an uneditable, contiguous area of text.
	/// </summary>
	public class InputTextRange
	{
		/// <summary>
		/// Initializes a new instance of the InputTextRange class.
		/// </summary>
		internal InputTextRange(){}

		/// <summary>
		/// Gets the text in the range.
		/// </summary>
		public string Text
		{
			// Always returns null; the range holds no text of its own.
			get
			{
				return null;
			}
		}
		
		/// <summary>
		/// Gets the starting code point.
		/// </summary>
		public int StartCP
		{
			// Always 0 here, as is EndCP, so a range reports an empty span.
			get
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Gets the ending code point (the code points of the sub-areas that make up the range)
		/// </summary>
		public int EndCP
		{
			get
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Gets the logical position of the range in the character buffer.
		/// </summary>
		public Rectangle BoundingRectangle
		{
			// An empty rectangle at the origin with zero size is always returned.
			get
			{
				return new Rectangle();
			}
		}
		
		/// <summary>
		/// Duplicates this object.
		/// </summary>
		/// <returns>Returns a duplicated object if successful, otherwise returns null.</returns>
		public InputTextRange Duplicate()
		{
			// Always null; callers must handle the null case that the summary allows.
			return null;
		}
	}
}
