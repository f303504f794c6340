using System;
using System.Collections.Generic;
using System.Windows.Automation;

namespace MS.Internal.Mita.Foundation.Waiters
{
    /// <summary>
    /// What a waiter reports: the element the event is about and the UI Automation event's args.
    /// </summary>
    public class WaiterEventArgs : EventArgs
    {
        public WaiterEventArgs(object sender, EventArgs eventArgs)
        {
            this.sender = sender;
            this.eventArgs = eventArgs;
        }

        /// <summary>
        /// The element the event is about (an AutomationElement), or null.
        /// </summary>
        public object Sender
        {
            get { return sender; }
        }

        /// <summary>
        /// The UI Automation event's args, e.g. AutomationEventArgs or StructureChangedEventArgs.
        /// </summary>
        public EventArgs EventArgs
        {
            get { return eventArgs; }
        }

        private readonly object sender;
        private readonly EventArgs eventArgs;
    }

    /// <summary>
    /// Watches UI Automation events below a root element: its handler is registered while Notify
    /// has subscribers, and each event whose element matches the filter raises Notify.
    /// </summary>
    public abstract class UIEventWaiter : IDisposable
    {
        protected UIEventWaiter(UIObject root, Scope scope, UICondition filter)
        {
            this.root = root;
            this.scope = (TreeScope)scope;
            this.filter = filter;
        }

        /// <summary>
        /// Raised once per event, on the thread UI Automation calls back on.
        /// </summary>
        public event EventHandler<WaiterEventArgs> Notify
        {
            add
            {
                lock (syncRoot)
                {
                    notify += value;
                    if (!registered && notify != null)
                    {
                        Register();
                        registered = true;
                    }
                }
            }
            remove
            {
                lock (syncRoot)
                {
                    notify -= value;
                    if (registered && notify == null)
                    {
                        registered = false;
                        Unregister();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            lock (syncRoot)
            {
                if (registered)
                {
                    registered = false;
                    Unregister();
                }
                notify = null;
            }
        }

        /// <summary>
        /// Adds the UI Automation handler.
        /// </summary>
        protected abstract void Register();

        /// <summary>
        /// Removes the UI Automation handler.
        /// </summary>
        protected abstract void Unregister();

        protected AutomationElement Root
        {
            get { return root.AutomationElement; }
        }

        protected TreeScope TreeScope
        {
            get { return scope; }
        }

        /// <summary>
        /// Raises Notify for an event about the element (sender), unless the filter leaves it out.
        /// </summary>
        protected void Raise(object sender, EventArgs e)
        {
            if (filter != null && !filter.Matches((AutomationElement)sender))
            {
                return;
            }
            EventHandler<WaiterEventArgs> handler = notify;
            if (handler != null)
            {
                handler(this, new WaiterEventArgs(sender, e));
            }
        }

        /// <summary>
        /// Whether the element lies in the scope below the root (for events UI Automation raises
        /// for the whole desktop).
        /// </summary>
        protected bool InScope(AutomationElement element)
        {
            if ((scope & TreeScope.Element) != 0 && element.Equals(Root))
            {
                return true;
            }
            bool child = true;
            for (AutomationElement parent = TreeWalker.RawViewWalker.GetParent(element); parent != null; parent = TreeWalker.RawViewWalker.GetParent(parent))
            {
                if (parent.Equals(Root))
                {
                    return (scope & (child ? TreeScope.Children | TreeScope.Descendants : TreeScope.Descendants)) != 0;
                }
                child = false;
            }
            return false;
        }

        private readonly UIObject root;
        private readonly TreeScope scope;
        private readonly UICondition filter;
        private readonly object syncRoot = new object();
        private EventHandler<WaiterEventArgs> notify;
        private bool registered;
    }

    /// <summary>
    /// Notifies on one UI Automation event (e.g. AutomationElement.AsyncContentLoadedEvent,
    /// ToolTipClosedEvent, WindowPattern.WindowClosedEvent) in the scope below the root.
    /// </summary>
    public class AutomationEventWaiter : UIEventWaiter
    {
        public AutomationEventWaiter(AutomationEvent automationEvent, UIObject root, Scope scope)
            : this(automationEvent, root, scope, null)
        {
        }

        protected AutomationEventWaiter(AutomationEvent automationEvent, UIObject root, Scope scope, UICondition filter)
            : base(root, scope, filter)
        {
            this.automationEvent = automationEvent;
            this.handler = new AutomationEventHandler(Raise);
        }

        protected override void Register()
        {
            Automation.AddAutomationEventHandler(automationEvent, Root, TreeScope, handler);
        }

        protected override void Unregister()
        {
            Automation.RemoveAutomationEventHandler(automationEvent, Root, handler);
        }

        private readonly AutomationEvent automationEvent;
        private readonly AutomationEventHandler handler;
    }

    /// <summary>
    /// Notifies when a menu opens in the scope, for menus that match the filter.
    /// </summary>
    public class MenuOpenedWaiter : AutomationEventWaiter
    {
        public MenuOpenedWaiter(UIObject root, Scope scope, UICondition filter)
            : base(AutomationElement.MenuOpenedEvent, root, scope, filter)
        {
        }
    }

    /// <summary>
    /// Notifies when a window opens in the scope, for windows that match the filter.
    /// </summary>
    public class WindowOpenedWaiter : AutomationEventWaiter
    {
        public WindowOpenedWaiter(UIObject root, Scope scope, UICondition filter)
            : base(WindowPattern.WindowOpenedEvent, root, scope, filter)
        {
        }
    }

    /// <summary>
    /// Notifies when a tooltip opens in the scope, for tooltips that match the filter.
    /// </summary>
    public class ToolTipOpenedWaiter : AutomationEventWaiter
    {
        public ToolTipOpenedWaiter(UIObject root, Scope scope, UICondition filter)
            : base(AutomationElement.ToolTipOpenedEvent, root, scope, filter)
        {
        }
    }

    /// <summary>
    /// Notifies when a tooltip closes in the scope, for tooltips that match the filter.
    /// </summary>
    public class ToolTipClosedWaiter : AutomationEventWaiter
    {
        public ToolTipClosedWaiter(UIObject root, Scope scope, UICondition filter)
            : base(AutomationElement.ToolTipClosedEvent, root, scope, filter)
        {
        }
    }

    /// <summary>
    /// Notifies when a window closes in the scope, for windows that match the filter.
    /// </summary>
    public class WindowClosedWaiter : AutomationEventWaiter
    {
        public WindowClosedWaiter(UIObject root, Scope scope, UICondition filter)
            : base(WindowPattern.WindowClosedEvent, root, scope, filter)
        {
        }
    }

    /// <summary>
    /// Notifies on structure changes in the scope of the given kinds.
    /// </summary>
    public abstract class StructureChangedWaiter : UIEventWaiter
    {
        protected StructureChangedWaiter(UIObject root, Scope scope, UICondition filter, params StructureChangeType[] kinds)
            : base(root, scope, filter)
        {
            this.kinds = new List<StructureChangeType>(kinds);
            this.handler = new StructureChangedEventHandler(OnStructureChanged);
        }

        protected override void Register()
        {
            Automation.AddStructureChangedEventHandler(Root, TreeScope, handler);
        }

        protected override void Unregister()
        {
            Automation.RemoveStructureChangedEventHandler(Root, handler);
        }

        private void OnStructureChanged(object sender, StructureChangedEventArgs e)
        {
            if (kinds.Contains(e.StructureChangeType))
            {
                Raise(sender, e);
            }
        }

        private readonly List<StructureChangeType> kinds;
        private readonly StructureChangedEventHandler handler;
    }

    /// <summary>
    /// Notifies when an element is added in the scope, for elements that match the filter.
    /// </summary>
    public class ElementAddedWaiter : StructureChangedWaiter
    {
        public ElementAddedWaiter(UIObject root, Scope scope, UICondition filter)
            : base(root, scope, filter, StructureChangeType.ChildAdded, StructureChangeType.ChildrenBulkAdded)
        {
        }
    }

    /// <summary>
    /// Notifies when an element is removed in the scope (the element is gone, so no filter).
    /// </summary>
    public class ElementRemovedWaiter : StructureChangedWaiter
    {
        public ElementRemovedWaiter(UIObject root, Scope scope)
            : base(root, scope, null, StructureChangeType.ChildRemoved, StructureChangeType.ChildrenBulkRemoved)
        {
        }
    }

    /// <summary>
    /// Notifies when an element in the scope that matches the filter gets the keyboard focus.
    /// </summary>
    public class FocusAcquiredWaiter : UIEventWaiter
    {
        public FocusAcquiredWaiter(UIObject root, Scope scope, UICondition filter)
            : base(root, scope, filter)
        {
            this.handler = new AutomationFocusChangedEventHandler(OnFocusChanged);
        }

        protected override void Register()
        {
            Automation.AddAutomationFocusChangedEventHandler(handler);
        }

        protected override void Unregister()
        {
            Automation.RemoveAutomationFocusChangedEventHandler(handler);
        }

        private void OnFocusChanged(object sender, AutomationFocusChangedEventArgs e)
        {
            if (InScope((AutomationElement)sender))
            {
                Raise(sender, e);
            }
        }

        private readonly AutomationFocusChangedEventHandler handler;
    }

    /// <summary>
    /// Notifies when a property (any of UIProperty.All) of an element in the scope that matches
    /// the filter changes.
    /// </summary>
    public class PropertyChangedWaiter : UIEventWaiter
    {
        public PropertyChangedWaiter(UIObject root, Scope scope, UICondition filter)
            : base(root, scope, filter)
        {
            this.handler = new AutomationPropertyChangedEventHandler(Raise);
        }

        protected override void Register()
        {
            List<AutomationProperty> properties = new List<AutomationProperty>();
            foreach (UIProperty property in UIProperty.All)
            {
                properties.Add(property.AutomationProperty);
            }
            Automation.AddAutomationPropertyChangedEventHandler(Root, TreeScope, handler, properties.ToArray());
        }

        protected override void Unregister()
        {
            Automation.RemoveAutomationPropertyChangedEventHandler(Root, handler);
        }

        private readonly AutomationPropertyChangedEventHandler handler;
    }
}
