using System;
using System.Windows.Forms;

namespace MS.Internal.Mita.MitaSpy
{
	/// <summary>
	/// The main entry point for the application.
	/// </summary>

	public static class Program
	{
		/// <summary>
		/// Windows Forms dialogs such as the save dialog require a single-threaded apartment on the
		/// main thread.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.Run(new MitaSpyForm());
		}
	}
};
