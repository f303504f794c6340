using System.Globalization;
using System.Text;
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Waiters;

namespace MS.Internal.Mita.MitaSpy
{
	/// <summary>
	/// Utility class to hold some static methods.
	/// </summary>
	internal static class Utilities
	{
		/// <summary>
		/// Converts an RuntimeId instance (that is a int array) to a string.
		/// </summary>
		/// <param name="runtimeId">RuntimeId of a UIObject.</param>
		/// <returns>The string representation of the RuntimeId.</returns>
		public static string RuntimeIdToString(int[] runtimeId)
		{
			// An empty array gives "{ }"; each value is followed by a space, so { 42, 7 } becomes
			// "{ 42 7 }".
			Validate.ArgumentNotNull(runtimeId, "runtimeId");

			StringBuilder sb = new StringBuilder("{ ");
			foreach (int runtimeIdValue in runtimeId)
			{
				// An int is never null, so this check never fails.
				Validate.ArgumentNotNull(runtimeIdValue, "runtimeId value");

				// The invariant culture keeps negative numbers and digits the same whatever the
				// user's locale.
				sb.Append(runtimeIdValue.ToString(CultureInfo.InvariantCulture));
				sb.Append(" ");
			}

			sb.Append("}");

			return sb.ToString();
		}
	}
}
