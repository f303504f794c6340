using System;
using MS.Internal.Mita.MitaSpy;

namespace MS.Internal.Directory.UI.Common
{
	public static class SchemaUtil
	{
		/// <summary>
		/// The wrapper control class of MS.Internal.Directory.UI.Framework for the identifier's
		/// control type (DS + the type's name), or null when the framework has none.
		/// </summary>
		public static Type GetControlDSType( IdentifierData identifier )
		{
			return typeof( SchemaUtil ).Assembly.GetType( "MS.Internal.Directory.UI.Framework.DS" + identifier.ControlType );
		}
	}
}
