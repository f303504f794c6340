using System.Windows.Automation;


namespace MS.Internal.Mita.Input
{
	/// <summary>
	/// Represents data for InputMethod events.
	/// </summary>
	public class InputMethodEventArgs : AutomationEventArgs
	{
		/// <summary>
		/// Initializes a new instance of the System.Windows.Automation.AutomationEventArgs class.
		/// </summary>
		/// <param name="evt">Identifies the type of the Automation event being raised.</param>
		public InputMethodEventArgs( AutomationEvent evt ) : base( evt ) {}
	}
}
