// A stand-in for UI Automation's event arguments and handler delegates.

namespace System.Windows.Automation
{
	public delegate void AutomationEventHandler(object sender, AutomationEventArgs e);
	public delegate void StructureChangedEventHandler(object sender, StructureChangedEventArgs e);
	public delegate void AutomationFocusChangedEventHandler(object sender, AutomationFocusChangedEventArgs e);
	public delegate void AutomationPropertyChangedEventHandler(object sender, AutomationPropertyChangedEventArgs e);

	public enum StructureChangeType { ChildAdded, ChildRemoved, ChildrenInvalidated, ChildrenBulkAdded, ChildrenBulkRemoved, ChildrenReordered }

	public class AutomationEventArgs : EventArgs
	{
		/// <summary>
		/// The event ID is dropped here and there is no EventId property, unlike UI Automation,
		/// which keeps it.
		/// </summary>
		public AutomationEventArgs(AutomationEvent eventId) { }
	}

	public sealed class StructureChangedEventArgs : AutomationEventArgs
	{
		readonly StructureChangeType type;

		/// <summary>
		/// Takes no runtime ID and has no GetRuntimeId, unlike UI Automation's constructor and
		/// method.
		/// </summary>
		public StructureChangedEventArgs(StructureChangeType structureChangeType)
			: base(AutomationElement.StructureChangedEvent)
		{
			this.type = structureChangeType;
		}

		public StructureChangeType StructureChangeType { get { return type; } }
	}

	public sealed class AutomationFocusChangedEventArgs : AutomationEventArgs
	{
		/// <summary>
		/// Has no object and child IDs, unlike UI Automation's constructor and ObjectId and
		/// ChildId.
		/// </summary>
		public AutomationFocusChangedEventArgs() : base(AutomationElement.AutomationFocusChangedEvent) { }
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
		readonly double percent;

		public AsyncContentLoadedEventArgs(double percentComplete)
			: base(AutomationElement.AsyncContentLoadedEvent)
		{
			this.percent = percentComplete;
		}

		public double PercentComplete { get { return percent; } }
	}

	public class ElementNotAvailableException : Exception
	{
		public ElementNotAvailableException() : base("The element is not available.") { }
	}
}
