/*
 * Static helpers moving text between files, assembly resources and strings: parsing a key=value
 * file into a dictionary, reading an embedded resource to its end, and writing a string to a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace MS.Internal.Directory.Common
{
	public static class FileUtil
	{
		/// <summary>
		/// Reads "key=value" lines; blank lines and lines without '=' are skipped.
		/// </summary>
		public static Dictionary<string, string> ParseKeyValues( string fileName )
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach ( string line in File.ReadAllLines( fileName ) )
			{
				int pos = line.IndexOf( '=' );
				// A line starting with '=' is skipped too; " a = b=c " splits at the first '='
				// into "a" and "b=c", and a repeated key keeps its last value.
				if ( pos > 0 )
					values[line.Substring( 0, pos ).Trim()] = line.Substring( pos + 1 ).Trim();
			}
			return values;
		}

		public static string ReadResourceFileInString( Assembly assembly, string resourceName )
		{
			using ( Stream stream = assembly.GetManifestResourceStream( resourceName ) )
			using ( StreamReader reader = new StreamReader( stream ) )
			{
				return reader.ReadToEnd();
			}
		}

		public static void WriteStringToFile( string path, string text )
		{
			File.WriteAllText( path, text );
		}
	}
}
