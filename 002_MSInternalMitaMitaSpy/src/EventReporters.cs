/*
 * Defines four Reporter subclasses, each bound to one UIObject root and differing mainly in the
 * waiter it creates. The focus, property and tooltip reporters watch the root's descendants, while
 * the window reporter uses the window-children scope. Each passes MitaSpyForm.Exclusions to its
 * waiter and exposes a static, stateless IReporterFactory that builds a new reporter of its own
 * kind for a given root. Only the property reporter overrides EventNotify. It wraps each event in
 * report args that add the property name and its old and new values to the report's tree node.
 */
using System;
using System.Globalization;
using System.Windows.Automation;
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Waiters;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Reports focus landing on the element or below it.
    /// </summary>
    public class FocusAcquiredReporter : Reporter
    {
        private UIObject _root;
        /// <summary>
        /// One factory per class, created with the type and shared. It keeps no state, so the same
        /// instance serves any number of roots.
        /// </summary>
        private static IReporterFactory _factory = new FactoryImplementation();

        public FocusAcquiredReporter(UIObject root)
        {
            Validate.ArgumentNotNull(root, "root");
            // The root stays set until Dispose clears it.
            _root = root;
        }

        public static IReporterFactory Factory
        {
            get { return _factory; }
        }

        /// <summary>
        /// Base disposal runs first, then the root reference is dropped. After that, ToString ends
        /// with an empty root name, since concatenating null adds nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _root = null;
        }

        public override string ToString()
        {
            return "Focus Acquired events for " + _root;
        }

        protected override UIEventWaiter CreateWaiter()
        {
            // Scope.Descendants covers focus arriving on any element under the root.
            return new FocusAcquiredWaiter(_root, Scope.Descendants, MitaSpyForm.Exclusions);
        }

        private class FactoryImplementation : IReporterFactory
        {
            public Reporter Create(UIObject root)
            {
                return new FocusAcquiredReporter(root);
            }
        }
    }

    /// <summary>
    /// Reports property changes of the element; each report lists the property and its old and
    /// new values.
    /// </summary>
    public class PropertyChangedReporter : Reporter
    {
        private UIObject _root;
        private static IReporterFactory _factory = new FactoryImplementation();

        public PropertyChangedReporter(UIObject root)
        {
            Validate.ArgumentNotNull(root, "root");
            _root = root;
        }

        public static IReporterFactory Factory
        {
            get { return _factory; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _root = null;
        }

        public override string ToString()
        {
            return "Property Changed events for " + _root;
        }

        protected override UIEventWaiter CreateWaiter()
        {
            return new PropertyChangedWaiter(_root, Scope.Descendants, MitaSpyForm.Exclusions);
        }

        /// <summary>
        /// Each notification becomes a PropertyChangedReportEventArgs, so the report can list the
        /// property details.
        /// </summary>
        protected override void EventNotify(object sender, WaiterEventArgs e)
        {
            OnReport(new PropertyChangedReportEventArgs(e));
        }

        private class FactoryImplementation : IReporterFactory
        {
            public Reporter Create(UIObject root)
            {
                return new PropertyChangedReporter(root);
            }
        }

        /// <summary>
        /// Receives the WaiterEventArgs that PopulateTreeNode later unwraps through EventArgs.
        /// </summary>
        private class PropertyChangedReportEventArgs : ReportEventArgs
        {
            public PropertyChangedReportEventArgs(WaiterEventArgs e)
                : base(e)
            {
            }

            public override void PopulateTreeNode(EventNode treeNode)
            {
                // The base nodes are added first, so the three property lines follow them.
                base.PopulateTreeNode(treeNode);
                // Makes two casts: the stored args to WaiterEventArgs, then its inner args to the
                // automation property event. Either cast throws InvalidCastException if the event
                // is of another kind.
                AutomationPropertyChangedEventArgs args = (AutomationPropertyChangedEventArgs)((WaiterEventArgs)EventArgs).EventArgs;
                treeNode.Nodes.Add(string.Format(CultureInfo.InstalledUICulture, "Property = {0}", args.Property.ProgrammaticName));
                // A null OldValue or NewValue formats as empty text, giving "OldValue = ".
                treeNode.Nodes.Add(string.Format(CultureInfo.InstalledUICulture, "OldValue = {0}", args.OldValue));
                treeNode.Nodes.Add(string.Format(CultureInfo.InstalledUICulture, "NewValue = {0}", args.NewValue));
            }
        }
    }

    /// <summary>
    /// Reports tooltips closing below the element.
    /// </summary>
    public class ToolTipClosedReporter : Reporter
    {
        private UIObject _root;
        private static IReporterFactory _factory = new FactoryImplementation();

        public ToolTipClosedReporter(UIObject root)
        {
            Validate.ArgumentNotNull(root, "root");
            _root = root;
        }

        public static IReporterFactory Factory
        {
            get { return _factory; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _root = null;
        }

        public override string ToString()
        {
            return "ToolTip Closed events for " + _root;
        }

        protected override UIEventWaiter CreateWaiter()
        {
            return new ToolTipClosedWaiter(_root, Scope.Descendants, MitaSpyForm.Exclusions);
        }

        private class FactoryImplementation : IReporterFactory
        {
            public Reporter Create(UIObject root)
            {
                return new ToolTipClosedReporter(root);
            }
        }
    }

    /// <summary>
    /// Reports windows closing among the element's window children.
    /// </summary>
    public class WindowClosedReporter : Reporter
    {
        private UIObject _root;
        private static IReporterFactory _factory = new FactoryImplementation();

        public WindowClosedReporter(UIObject root)
        {
            Validate.ArgumentNotNull(root, "root");
            _root = root;
        }

        public static IReporterFactory Factory
        {
            get { return _factory; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _root = null;
        }

        public override string ToString()
        {
            return "Window Closed events for " + _root;
        }

        protected override UIEventWaiter CreateWaiter()
        {
            // Window children rather than descendants, unlike the other three reporters.
            return new WindowClosedWaiter(_root, Scope.WindowElementChildren, MitaSpyForm.Exclusions);
        }

        private class FactoryImplementation : IReporterFactory
        {
            public Reporter Create(UIObject root)
            {
                return new WindowClosedReporter(root);
            }
        }
    }
}
