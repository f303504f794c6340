/*
 * Wraps a menu-opened waiter as a reporter. The constructor stores a required root. CreateWaiter
 * watches that root's descendants for opened menus, skipping the spy form's exclusions, and
 * EventNotify turns each waiter notification into a report. A single shared static factory builds
 * instances from a root. Dispose clears the root, so ToString and CreateWaiter depend on the
 * reporter not having been disposed yet.
 */
using System.Windows.Automation;

using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Waiters;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Reporter for <see cref="MenuOpenedEvent"/>
    /// </summary>
    public class MenuOpenedReporter : Reporter
    {
        private UIObject _root;

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="root">The scope of the events to watch for</param>
        public MenuOpenedReporter(UIObject root)
        {
            Validate.ArgumentNotNull(root, "root");

            _root = root;
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this._root = null;
        }

        /// <summary>
        /// Gets a string representation.
        /// </summary>
        /// <returns>Description</returns>
        public override string ToString()
        {
            return "Menu Opened events for " + _root.ToString();
        }

        /// <summary>
        /// Returns the static Factory property.
        /// </summary>
        public static IReporterFactory Factory
        {
            get { return _factory; }
        }
        /// <summary>
        /// One factory instance is created when the type initializes and is returned on every
        /// Factory read.
        /// </summary>
        static IReporterFactory _factory = new FactoryImplementation();

        private class FactoryImplementation : IReporterFactory
        {
            public Reporter Create(UIObject root)
            {
                return new MenuOpenedReporter(root);
            }
        }

        protected override UIEventWaiter CreateWaiter()
        {
            return new MenuOpenedWaiter(_root, Scope.Descendants, MitaSpyForm.Exclusions);
        }

        protected override void EventNotify(object sender, WaiterEventArgs e)
        {
            // The waiter's event arguments are wrapped as they are, with no filtering.
            OnReport(new ReportEventArgs(e));
        }
    }
}
