using System;
using System.Collections.Generic;

namespace MS.Internal.Directory.Common.CommandLineParser
{
	public enum ParamTypeEnum
	{
		String
	}

	/// <summary>
	/// One switch that the command line may give as "-name value".
	/// </summary>
	public class Parameter
	{
		public readonly string Name;
		public readonly string Description;
		public readonly bool Required;
		public readonly ParamTypeEnum Type;
		public readonly object DefaultValue;

		public Parameter( string name, string description, bool required, ParamTypeEnum type, object defaultValue )
		{
			Name = name;
			Description = description;
			Required = required;
			Type = type;
			DefaultValue = defaultValue;
		}
	}

	public class InvalidParameterException : Exception
	{
		public InvalidParameterException( string message ) : base( message )
		{
		}
	}

	public class ParameterParser
	{
		private Parameter[] m_parameters;
		private Dictionary<string, object> m_values = new Dictionary<string, object>( StringComparer.OrdinalIgnoreCase );

		public ParameterParser( Parameter[] parameters )
		{
			m_parameters = parameters;
		}

		/// <summary>
		/// Reads "-name value" pairs; an unknown switch, a switch without a value or a missing
		/// required switch throws InvalidParameterException.
		/// </summary>
		public void SubmitUserParams( string[] args )
		{
			for ( int i = 0; i < args.Length; i += 2 )
			{
				string name = args[i].TrimStart( '-', '/' );
				if ( Find( name ) == null || name.Length == args[i].Length )
					throw new InvalidParameterException( "Unknown parameter: " + args[i] );
				if ( i + 1 >= args.Length )
					throw new InvalidParameterException( "Parameter " + args[i] + " has no value." );
				m_values[name] = args[i + 1];
			}

			foreach ( Parameter p in m_parameters )
			{
				if ( p.Required && !m_values.ContainsKey( p.Name ) )
					throw new InvalidParameterException( "Missing required parameter: -" + p.Name + " (" + p.Description + ")" );
			}
		}

		/// <summary>
		/// The value given on the command line, else the parameter's default.
		/// </summary>
		public object GetParameter( string name )
		{
			object value;
			if ( m_values.TryGetValue( name, out value ) )
				return value;
			Parameter p = Find( name );
			return p == null ? null : p.DefaultValue;
		}

		private Parameter Find( string name )
		{
			return Array.Find( m_parameters, delegate( Parameter p )
			{
				return string.Equals( p.Name, name, StringComparison.OrdinalIgnoreCase );
			} );
		}
	}
}
