/*
 * Generates C# wrapper classes and a sources list from an application metadata XML file by filling
 * embedded templates through plain string replacement. Main deserializes the metadata, writes one
 * App class for the application's direct children, flattens the control tree breadth-first, and
 * writes one class for each control flagged as a component, then writes the sources file naming
 * every generated file. The generation methods share static state: the current template, four
 * StringBuilders for constants, fields, properties and init lines, a control counter and the
 * accumulated file list. Because of this, Main must run the steps in this order and reset the
 * builders before each component. IDs are rewritten in place into C# identifiers before they
 * become names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;


using MS.Internal.Directory.Common.CommandLineParser;
using MS.Internal.Directory.Common;
using MS.Internal.Directory.UI.Common;
using MS.Internal.Directory.UI.Framework;
using MS.Internal.Mita.MitaSpy;


namespace MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator
{
	public class WrapperClassGenerator
	{
		const string CONFIG_FILE_NAME = "wrapper.config";
		const string EMBED_TEMPLATE_FILE_NAME = "MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator.EmbedWrapperTmpl.cfg";
		const string APP_TEMPLATE_FILE_NAME = "MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator.AppWrapperTmpl.cfg";
		const string WAIT4PAGE_FN_TMPL_FILE_NAME = "MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator.WaitForPageFuncTmpl.cfg";
		const string SOURCE_TMPL_FILE_NAME = "MS.Internal.Directory.UI.Common.Tool.WrapperClassGenerator.SourcesTmpl.cfg";
		const string COMPONENT_NAME = "Component";
		const string APP_NAME = "App";
		const string PARAM_FILE = "f";
		const string PARAM_Output = "output";

		private static string s_ConstDeclTemplate = "        private const string s_{0} = \"{1}\";" + Environment.NewLine;
		private static string s_VarDeclTemplate = "        private {0} {1};" + Environment.NewLine;
		/// <summary>
		/// The three init templates share one argument order: field, type, the parent expression
		/// whose MetaData (AppMetaData in the app file) is searched, the s_ constant, and a last
		/// argument. The app file fills that last argument with the literal null and control files
		/// with the parent name.
		/// </summary>
		private static string s_VarAppInitNewTemplate = "            {0} = new {1}(m_app, DSControlHelper.GetChild({2}.AppMetaData, {3}), {4});" + Environment.NewLine;
		private static string s_VarInitNewTemplate = "            {0} = new {1}(m_app, DSControlHelper.GetChild({2}.MetaData, {3}), {4});" + Environment.NewLine;
		/// <summary>
		/// Unlike the two new templates, this one builds the control through ControlFactory and
		/// casts the result to the resolved type name.
		/// </summary>
		private static string s_VarInitCreateTemplate = "            {0} = ({1}) ControlFactory.CreateControl( m_app, DSControlHelper.GetChild({2}.MetaData, {3}), {4} );" + Environment.NewLine;
		/// <summary>
		/// Written with &lt; and &gt; instead of braces because string.Format would read literal
		/// braces as format items. Callers swap them to { and } after formatting, which also turns
		/// any &lt; or &gt; inside the substituted names into braces.
		/// </summary>
		private static string s_PubPropTemplate =
			"        public {0} {1} " + Environment.NewLine +
			"        <" + Environment.NewLine +
			"            get <" + Environment.NewLine +
			"                return {2};" + Environment.NewLine +
			"            >" + Environment.NewLine +
			"        >" + Environment.NewLine;

		/// <summary>
		/// Placeholders replaced with String.Replace; every occurrence is replaced, and a
		/// placeholder that is never replaced stays in the written text.
		/// </summary>
		const string s_Tmpl_Namespace = "%TMPL_NAMESPACE%";
		const string s_Tmpl_AppClass = "%TMPL_APP_NAME%";
		const string s_Tmpl_MainWindow = "%TMPL_MAIN_WINDOW%";
		const string s_Tmpl_NoOfCtrls = "%TMPL_NO_OF_CTRLS%";
		const string s_Tmpl_IdConstDecl = "%TMPL_ID_CONST_DECL%";
		const string s_Tmpl_VariableDecl = "%TMPL_VARIABLE_DECL%";
		const string s_Tmpl_PublicPropDecl = "%TMPL_PUBLIC_PROP_DECL%";
		const string s_Tmpl_UICtrlInit = "%TMPL_UI_CTRL_INIT%";
		const string s_Tmpl_IdentifiablePg_Intf = "%IDENTIFIABLE_PAGE_INTF%";
		const string s_Tmpl_WaitForPageFunc = "%TMPL_WAIT_FOR_PAGE_FUNC%";
		const string s_Tmpl_XmlFileName = "%TMPL_XML_FILE_NAME%";
		const string s_Tmpl_This_Type = "%TMPL_THIS_TYPE%";
		const string s_Tmpl_CSFiles = "%TMPL_CS_FILE_NAME%";
		const string s_Tmpl_TargetName = "%TMPL_TARGETNAME%";

		/// <summary>
		/// Per-run values set in Main and read by the Generate methods. s_TemplateCSFile holds the
		/// app template during GenerateAppFile and the component template afterwards.
		/// </summary>
		private static string s_TargetName;
		private static string s_TemplateCSFile;
		private static string s_NameSpace;
		private static string s_XMLFileName;
		private static string s_WaitForPageFuncData;

		private static string s_TemplateSourcesFile;
		/// <summary>
		/// Starts null, which += treats as empty. Each generated class appends two names, each
		/// ending in a space, backslash and newline so they form continued lines in the sources
		/// file.
		/// </summary>
		private static string s_CSFileNames;

		private static string s_IdentifiablePageInterface =
			", IIdentifiablePage";

		/// <summary>
		/// Parent expression for a component's direct children; deeper children get their parent's
		/// converted ID instead.
		/// </summary>
		private const string s_MainWindowVarName = "m_thisInstance";

		private static Dictionary<string, string> s_Config = null;

		/// <summary>
		/// Counts entries added by FillTemplateBuffers; a control skipped for lack of a type is not
		/// counted.
		/// </summary>
		private static int s_NoOfChildren = 0;

		/// <summary>
		/// Shared output buffers for GenerateAppFile and FillTemplateBuffers; Main swaps in fresh
		/// ones before each component so each file gets only its own declarations.
		/// </summary>
		private static StringBuilder s_ConstantDeclBuilder = new StringBuilder();
		private static StringBuilder s_VariableDeclBuilder = new StringBuilder();
		private static StringBuilder s_PubPropDeclBuilder = new StringBuilder();
		private static StringBuilder s_CtrlInitBuilder = new StringBuilder();

		private static string s_Output = string.Empty;
		
		
		/// <summary>
		/// Accepts a letter, underscore or @ followed by at least one letter, digit or underscore,
		/// so every accepted name has two or more characters.
		/// </summary>
		static Regex reg = new Regex( @"^(([a-zA-Z]|[_]|[@]){1,1})([a-zA-Z0-9]|[_])+$", RegexOptions.Compiled);
		/// <summary>
		/// Incremented only when a name still fails the pattern after spaces are replaced; never
		/// reset during a run.
		/// </summary>
		volatile static int countPrefix = 0;
		private static StringBuilder prefixStringBuilder = null;
		const string prefix = "prefix_";

		/// <summary>
		/// Any exception after parameter parsing, such as an unreadable file, bad XML or a failed
		/// write, is caught by the outer handler and printed; files already written stay in place.
		/// </summary>
		public static void Main( string[] args )
		{
			try
			{
				ParameterParser pParser = GetParameterParser();

				try
				{
					// Invalid arguments print the message and usage and end the run before any
					// file is read.
					pParser.SubmitUserParams( args );
				}
				catch ( InvalidParameterException e )
				{
					Console.WriteLine( e.Message );
					Console.WriteLine();
					Console.WriteLine( "Usage: $ toolname -f <meta-data-xml-file-name>" );
					Console.WriteLine( " -f " );
					Console.WriteLine( "   Metadata XML file path" );
					return;
				}


				// When output is omitted, its empty default makes each Path.Combine below yield a
				// bare file name such as "sources", written relative to the current directory.
				s_Output = pParser.GetParameter( PARAM_Output ).ToString();

				// the local file name of main window meta data XML file
				string xmlFilePath = pParser.GetParameter( PARAM_FILE ).ToString();
				// Only the file name is kept, so dir/Main.xml yields Main.xml for the XML
				// placeholder.
				s_XMLFileName = System.IO.Path.GetFileName( xmlFilePath );

				s_Config = FileUtil.ParseKeyValues( CONFIG_FILE_NAME );
				// Without a namespace key s_NameSpace stays null, and String.Replace with a null
				// value deletes the namespace placeholder.
				s_Config.TryGetValue( "namespace", out s_NameSpace );

				ApplicationMetaDataType appObject;
				using ( Stream stream = new FileStream( xmlFilePath, FileMode.Open, FileAccess.Read ) )
				{
					XmlSerializer xSer = new XmlSerializer( typeof( ApplicationMetaDataType ) );
					appObject = ( ApplicationMetaDataType )xSer.Deserialize( stream );
				}

				// An application named Foo gives the target FooTestAutomation.
				s_TargetName = appObject.Name + "TestAutomation";

				s_TemplateCSFile = FileUtil.ReadResourceFileInString( Assembly.GetExecutingAssembly(), APP_TEMPLATE_FILE_NAME );
				// Runs before the builders are first reset, so it fills the builders created with
				// the fields. It also converts the direct children's IDs in place before the list
				// below is built.
				GenerateAppFile( appObject );

				s_TemplateCSFile = FileUtil.ReadResourceFileInString( Assembly.GetExecutingAssembly(), EMBED_TEMPLATE_FILE_NAME );
				s_WaitForPageFuncData = FileUtil.ReadResourceFileInString( Assembly.GetExecutingAssembly(), WAIT4PAGE_FN_TMPL_FILE_NAME );

				// Collect all elements of appObject and their children (ControlMetaDataType) into list childControls
				List<ControlMetaDataType> childControls = new List<ControlMetaDataType>();

				//================== get MainWindow ===============
				ControlMetaDataType ctrlObject;
				int count;
				int i;

				// the main window's children
				foreach ( ControlMetaDataType mainWndChild in appObject.ChildControls )
					childControls.Add( mainWndChild );

				// The bound is refreshed after each append, so children added during the walk are
				// visited too. With children A and B where A holds A1, the list grows to A, B, A1
				// and the loop stops after three steps. The order is breadth-first, so a parent
				// always comes before its children.
				count = childControls.Count;

				// walk through the added list
				for ( i = 0; i < count; i++ )
				{
					ctrlObject = childControls[i];

					// the child of list element; a leaf written without <ChildControls> has none
					if ( ctrlObject.ChildControls != null )
					{
						foreach ( ControlMetaDataType child in ctrlObject.ChildControls )
						{
							childControls.Add( child );
						}
					}

					count = childControls.Count;
				}

			
				// Every control flagged Component, at any depth, gets its own file.
				foreach ( ControlMetaDataType child in childControls )
				{
					if ( child.Component == true )
					{
						s_ConstantDeclBuilder = new StringBuilder();
						s_VariableDeclBuilder = new StringBuilder();
						s_PubPropDeclBuilder = new StringBuilder();
						s_CtrlInitBuilder = new StringBuilder();
						s_NoOfChildren = 0;

						GenerateFile( child );
					}
				}

				// Runs last because s_CSFileNames is complete only after every class file has been
				// generated.
				s_TemplateSourcesFile = FileUtil.ReadResourceFileInString( Assembly.GetExecutingAssembly(), SOURCE_TMPL_FILE_NAME );
				GenerateSourcesFile();

			}
			catch ( Exception e )
			{
				Console.WriteLine( e.ToString() );
			}
		}

		/// <summary>
		/// Fills the sources template with the XML file name, namespace, file list and target name,
		/// and writes it as a file named sources in the output directory.
		/// </summary>
		private static void GenerateSourcesFile()
		{
			string cs = string.Copy( s_TemplateSourcesFile );

			cs = cs.Replace( s_Tmpl_XmlFileName, s_XMLFileName );
			cs = cs.Replace( s_Tmpl_Namespace, s_NameSpace );
			cs = cs.Replace( s_Tmpl_CSFiles, s_CSFileNames );
			cs = cs.Replace( s_Tmpl_TargetName, s_TargetName );


			string sourcesPath = Path.Combine( s_Output, "sources" );
			FileUtil.WriteStringToFile( sourcesPath, cs );
		}

		/// <summary>
		/// Builds the App class from the application's direct children only. Whatever its Component
		/// flag, each child becomes a field and read-only property of type ID plus Component,
		/// created with m_app as parent and null as the last argument.
		/// </summary>
		private static void GenerateAppFile( ApplicationMetaDataType appMetaData )
		{

			string cs = string.Copy( s_TemplateCSFile );

			cs = cs.Replace( s_Tmpl_Namespace, s_NameSpace );
			cs = cs.Replace( s_Tmpl_AppClass, appMetaData.Name + APP_NAME );
			cs = cs.Replace( s_Tmpl_XmlFileName, s_XMLFileName );

			s_CSFileNames += appMetaData.Name + "AppHelper.cs \\" + Environment.NewLine;
			
			// append the children components classes into this file
			foreach ( ControlMetaDataType child in appMetaData.ChildControls )
			{
				// The converted ID is written back into the metadata, so every later use sees the
				// C# name; the constant keeps the metadata's own ID, the key it is looked up by.
				string metaDataID = child.ID;
				child.ID = ConvertFrienlyName( child.ID );

				string childID = child.ID;


				// Only the first character is lowercased: ID MainPage gives m_mainPage.
				string childVariableName = "m_" + childID.Substring( 0, 1 ).ToLower() + childID.Substring( 1 );

				string appVariableName = "m_app";

				string childCtrlName = childID + COMPONENT_NAME;

				string csConstantDecl = string.Format(
										s_ConstDeclTemplate, child.ID, metaDataID );
				s_ConstantDeclBuilder.Append( csConstantDecl );


				// normal property
				string csPubProp = string.Format(
									  s_PubPropTemplate, childCtrlName, childID, childVariableName );
				csPubProp = csPubProp.Replace( ">", "}" );
				csPubProp = csPubProp.Replace( "<", "{" );

				s_PubPropDeclBuilder.Append( csPubProp );


				// normal variable decl
				string csVarDecl = string.Format(
									  s_VarDeclTemplate, childCtrlName, childVariableName );
				s_VariableDeclBuilder.Append( csVarDecl );



				// normal variable init for control type
				string csCtrlInit =
					string.Format(
						s_VarAppInitNewTemplate,
						childVariableName,
						childCtrlName,
						appVariableName,
						"s_" + childID,
						"null"
					   );
				s_CtrlInitBuilder.Append( csCtrlInit );
				
			}

			cs = cs.Replace( s_Tmpl_IdConstDecl, s_ConstantDeclBuilder.ToString() );
			cs = cs.Replace( s_Tmpl_VariableDecl, s_VariableDeclBuilder.ToString() );
			cs = cs.Replace( s_Tmpl_PublicPropDecl, s_PubPropDeclBuilder.ToString() );
			cs = cs.Replace( s_Tmpl_UICtrlInit, s_CtrlInitBuilder.ToString() );

			string helperFileName = Path.Combine( s_Output, appMetaData.Name + "App.cs" );
			FileUtil.WriteStringToFile( helperFileName, cs );
			s_CSFileNames += appMetaData.Name + "App.cs \\" + Environment.NewLine;
		}

		/// <summary>
		/// Writes one class for a component using the embed template. Its direct children are added
		/// through FillTemplateBuffers, which relies on the builders and counter that Main has just
		/// reset.
		/// </summary>
		private static void GenerateFile( ControlMetaDataType cmd )
		{
			// The ID may already have been converted by GenerateAppFile or FillTemplateBuffers. A
			// converted name matches the pattern, so converting again leaves it unchanged and does
			// not advance the counter.
			cmd.ID = ConvertFrienlyName( cmd.ID );

			string cs = string.Copy( s_TemplateCSFile );

			cs = cs.Replace( s_Tmpl_Namespace, s_NameSpace );
			cs = cs.Replace( s_Tmpl_MainWindow, cmd.ID + COMPONENT_NAME );

			s_CSFileNames += cmd.ID + "Helper.cs \\" + Environment.NewLine;
			
			// Interface and method for waiting a page
			if ( cmd.PageIdentifier != null && cmd.PageIdentifier.ChildControlId != null )
			{
				// The wait function and the interface are added only when the page identifier
				// names a child control; otherwise both placeholders are blanked.
				cs = cs.Replace( s_Tmpl_WaitForPageFunc, s_WaitForPageFuncData );
				cs = cs.Replace( s_Tmpl_IdentifiablePg_Intf, s_IdentifiablePageInterface );
			}
			else
			{
				cs = cs.Replace( s_Tmpl_WaitForPageFunc, "" );
				cs = cs.Replace( s_Tmpl_IdentifiablePg_Intf, "" );
			}

			// the main window' children
			if ( cmd.ChildControls != null )
			{
				// The four buffer placeholders and the type placeholder are replaced only when the
				// component has a child list.
				foreach ( ControlMetaDataType child in cmd.ChildControls )
				{
					FillTemplateBuffers( child, s_MainWindowVarName );
				}

				cs = cs.Replace( s_Tmpl_IdConstDecl, s_ConstantDeclBuilder.ToString() );
				cs = cs.Replace( s_Tmpl_VariableDecl, s_VariableDeclBuilder.ToString() );
				cs = cs.Replace( s_Tmpl_PublicPropDecl, s_PubPropDeclBuilder.ToString() );
				cs = cs.Replace( s_Tmpl_UICtrlInit, s_CtrlInitBuilder.ToString() );

				cs = cs.Replace( s_Tmpl_This_Type, SchemaUtil.GetControlDSType( cmd.Identifier ).ToString() );
			}

			// s_NoOfChildren is reset with the other buffers, so this counts this component's
			// controls only.
			cs = cs.Replace( s_Tmpl_NoOfCtrls, s_NoOfChildren.ToString() );

			// Named after the converted ID, so an ID of My Page gives My_Page.cs.
			string helperFileName = Path.Combine( s_Output, cmd.ID + ".cs" );
			FileUtil.WriteStringToFile( helperFileName, cs );
			s_CSFileNames += cmd.ID + ".cs \\" + Environment.NewLine;
		}

		/// <summary>
		/// Appends one child's constant, field, property and init line to the shared builders, then
		/// recurses with the child's converted ID as the parent expression. A component child's own
		/// children are not visited here, because Main gives that component its own file.
		/// </summary>
		private static void FillTemplateBuffers( ControlMetaDataType child, string parentVariableName )
		{
			// The ID is converted in place, so the constant, field, property and init line all use
			// the same name; the constant's value stays the metadata's own ID.
			string metaDataID = child.ID;
			child.ID = ConvertFrienlyName( child.ID );
			string childID = child.ID;
			string childVariableName = "m_" + child.ID.Substring( 0, 1 ).ToLower() + child.ID.Substring( 1 );

			// normal constant declaration
			string csConstantDecl = string.Format(
				s_ConstDeclTemplate, child.ID, metaDataID );

			string csVarInit;
			string childCtrlName = string.Empty;

			Type controlDSType;


			// A plain control takes its type from SchemaUtil; a component's type is its own ID
			// plus Component.
			if ( child.Component == false )
			{
				controlDSType = SchemaUtil.GetControlDSType( child.Identifier );

				// With no type found, nothing is appended, the counter is unchanged and the
				// control's children are skipped, though the ID has already been rewritten.
				if ( controlDSType == null )
				{
					Console.WriteLine( "No class found for type: " + child.Identifier.ControlType );
					return;
				}

				childCtrlName = controlDSType.ToString();

				// normal variable init for control type
				csVarInit =
					string.Format(
						s_VarInitCreateTemplate,
						childVariableName,
						childCtrlName,
						parentVariableName,
						"s_" + childID,
						parentVariableName
					   );
			}
			else
			{
				childCtrlName = child.ID + COMPONENT_NAME;

				// normal variable init for component type
				csVarInit =
					string.Format(
						s_VarInitNewTemplate,
						childVariableName,
						childCtrlName,
						parentVariableName,
						"s_" + childID,
						parentVariableName
					   );
			}

			++s_NoOfChildren;

			// normal variable declaration
			string csVarDecl = string.Format(
									  s_VarDeclTemplate, childCtrlName, childVariableName );

			// normal property
			string csPubProp = string.Format(
								  s_PubPropTemplate, childCtrlName, childID, childVariableName );
			csPubProp = csPubProp.Replace( ">", "}" );
			csPubProp = csPubProp.Replace( "<", "{" );
			// append into string builder
			// ID constant declaration
			s_ConstantDeclBuilder.Append( csConstantDecl );

			// Private variable
			s_VariableDeclBuilder.Append( csVarDecl );

			// Public property {get;} in class
			s_PubPropDeclBuilder.Append( csPubProp );

			// variable init
			s_CtrlInitBuilder.Append( csVarInit );

			// the element' children
			if ( child.Component == false && child.ChildControls != null && child.ChildControls.Length > 0 )
			{
				foreach ( ControlMetaDataType childChild in child.ChildControls )
				{
					FillTemplateBuffers( childChild, childID );
				}
			}

		}
		#region Methods called by Main
		/// <summary>
		/// -f is required with no default; output is optional with string.Empty as its default,
		/// which Main relies on.
		/// </summary>
		private static ParameterParser GetParameterParser()
		{
			Parameter[] validParameters = new Parameter[]
				{
					new Parameter( PARAM_FILE, "Metadata XML file path", true, ParamTypeEnum.String, null ),
					new Parameter( PARAM_Output, "Generated class files output path", false, ParamTypeEnum.String, string.Empty )
				};


			return new ParameterParser( validParameters );
		}
		#endregion

		#region Name check
		/// <summary>
		/// Returns a name matching the pattern. Valid names pass through unchanged, and spaces
		/// become underscores first; only if the name still fails is the prefix path taken. For
		/// example "a" has no space and still fails, so with a counter of 0 it becomes prefix_0a.
		/// An empty ID becomes prefix_0 in the same way, and a null ID makes IsMatch throw, which
		/// Main prints.
		/// </summary>
		private static string ConvertFrienlyName( string name )
		{
			if ( reg.IsMatch( name ) )
				return name;
			
			prefixStringBuilder = new StringBuilder( name );
 			if (name.Contains(" "))
 			{
 				prefixStringBuilder.Replace(' ', '_');
 				// A name fixed by this step alone, such as "My Button" becoming My_Button, is
 				// reported and returned without a counter.
 				Output("\"" + name + "\" contains space character which has been fixed.");
 			}
			
			if ( !reg.IsMatch( prefixStringBuilder.ToString() ) )
			{
				// Each rejected character becomes '_', then the counter goes in and "prefix_" in
				// front of it, so with a counter of 3, "1st#" becomes "prefix_31st_". The counter
				// keeps fixed names apart even when the inputs differ only in the rejected characters.
				prefixStringBuilder = new StringBuilder( Regex.Replace( prefixStringBuilder.ToString(), "[^a-zA-Z0-9_]", "_" ) );
				prefixStringBuilder.Insert( 0, countPrefix++ );
				prefixStringBuilder.Insert( 0, prefix );
				Output( "\"" + name + "\" contains invalid characters or illegal variable for C# which has been fixed." );
			}
			return prefixStringBuilder.ToString();
		}
		/// <summary>
		/// Output message color
		/// </summary>
		/// <param name="message">
		/// message
		/// </param>
		private static void Output( string message )
		{
			// Sets yellow for the message, then sets White rather than restoring whatever color
			// was in use before.
			Console.ForegroundColor = ConsoleColor.Yellow;
			Console.WriteLine( message );
			Console.ForegroundColor = ConsoleColor.White;
		}
		
		#endregion
	}
}
