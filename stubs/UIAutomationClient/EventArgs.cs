// A stand-in for UI Automation's event arguments and handler delegates.

namespace System.Windows.Automation
{
	public delegate void AutomationEventHandler(object sender, AutomationEventArgs e);
	public delegate void StructureChangedEventHandler(object sender, StructureChangedEventArgs e);
	public delegate void AutomationFocusChangedEventHandler(object sender, AutomationFocusChangedEventArgs e);
	public delegate void AutomationPropertyChangedEventHandler(object sender, AutomationPropertyChangedEventArgs e);

	public enum StructureChangeType { ChildAdded, ChildRemoved, ChildrenInvalidated, ChildrenBulkAdded, ChildrenBulkRemoved, ChildrenReordered }
	public enum AsyncContentLoadedState { Beginning, Progress, Completed }

	public class AutomationEventArgs : EventArgs
	{
		readonly AutomationEvent eventId;
		public AutomationEventArgs(AutomationEvent eventId) { this.eventId = eventId; }
		public AutomationEvent EventId { get { return eventId; } }
	}

	public sealed class StructureChangedEventArgs : AutomationEventArgs
	{
		readonly StructureChangeType type;
		readonly int[] runtimeId;

		public StructureChangedEventArgs(StructureChangeType structureChangeType, int[] runtimeId)
			: base(AutomationElement.StructureChangedEvent)
		{
			this.type = structureChangeType;
			this.runtimeId = runtimeId;
		}

		public StructureChangeType StructureChangeType { get { return type; } }
		public int[] GetRuntimeId() { return (int[])runtimeId.Clone(); }
	}

	public sealed class AutomationFocusChangedEventArgs : AutomationEventArgs
	{
		readonly int idObject, idChild;

		public AutomationFocusChangedEventArgs(int idObject, int idChild)
			: base(AutomationElement.AutomationFocusChangedEvent)
		{
			this.idObject = idObject;
			this.idChild = idChild;
		}

		public int ObjectId { get { return idObject; } }
		public int ChildId { get { return idChild; } }
	}

	public sealed class AutomationPropertyChangedEventArgs : AutomationEventArgs
	{
		readonly AutomationProperty property;
		readonly object oldValue, newValue;

		public AutomationPropertyChangedEventArgs(AutomationProperty property, object oldValue, object newValue)
			: base(AutomationElement.AutomationPropertyChangedEvent)
		{
			this.property = property;
			this.oldValue = oldValue;
			this.newValue = newValue;
		}

		public AutomationProperty Property { get { return property; } }
		public object OldValue { get { return oldValue; } }
		public object NewValue { get { return newValue; } }
	}

	public sealed class AsyncContentLoadedEventArgs : AutomationEventArgs
	{
		readonly AsyncContentLoadedState state;
		readonly double percent;

		public AsyncContentLoadedEventArgs(AsyncContentLoadedState asyncContentState, double percentComplete)
			: base(AutomationElement.AsyncContentLoadedEvent)
		{
			this.state = asyncContentState;
			this.percent = percentComplete;
		}

		public AsyncContentLoadedState AsyncContentLoadedState { get { return state; } }
		public double PercentComplete { get { return percent; } }
	}

	public sealed class WindowClosedEventArgs : AutomationEventArgs
	{
		readonly int[] runtimeId;

		public WindowClosedEventArgs(int[] runtimeId) : base(WindowPattern.WindowClosedEvent)
		{
			this.runtimeId = runtimeId;
		}

		public int[] GetRuntimeId() { return (int[])runtimeId.Clone(); }
	}

	public class ElementNotAvailableException : Exception
	{
		public ElementNotAvailableException() : base("The element is not available.") { }
		public ElementNotAvailableException(string message) : base(message) { }
	}
}
