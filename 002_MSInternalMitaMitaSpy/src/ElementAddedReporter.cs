/*
 * Reports elements added under a UI root. The base Reporter gets its waiter from CreateWaiter,
 * here an ElementAddedWaiter over the root's window element children that skips
 * MitaSpyForm.Exclusions. Each waiter event reaching EventNotify is wrapped in ReportEventArgs and
 * raised through OnReport. Instances come from the static Factory, whose Create takes only the
 * root.
 */
using System.Windows.Automation;
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Waiters;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Create this class by calling Factory property
    /// </summary>
    public class ElementAddedReporter : Reporter
    {
        private UIObject _root;

        #region Public Methods

        public ElementAddedReporter(UIObject root)
        {
            Validate.ArgumentNotNull(root, "root");

            _root = root;
        } // ctor

        #region overridden properties

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _root = null;
        }

        public override string ToString()
        {
            return "Element Added events for " + _root.ToString();
        } // ToString

        protected override UIEventWaiter CreateWaiter()
        {
            // The scope is fixed here, unlike in WindowOpenedReporter, and the exclusion list is
            // read again each time a waiter is created.
            return new ElementAddedWaiter(_root, Scope.WindowElementChildren, MitaSpyForm.Exclusions);
        } // CreateWaiter

        protected override void EventNotify(object sender, WaiterEventArgs e)
        {
            this.OnReport(new ReportEventArgs(e));
        } // EventNotify

        #endregion


        #region IReporterFactory Members

        /// <summary>
        /// Created once per type, so every read of Factory returns the same factory object.
        /// </summary>
        static IReporterFactory _factory = new FactoryImplementation();

        public static IReporterFactory Factory
        {
            get { return _factory; }
        }

        class FactoryImplementation : IReporterFactory
        {

            #region IReporterFactory Members

            public Reporter Create(UIObject root)
            {
                return new ElementAddedReporter(root);
            }
            #endregion
        }

        #endregion


        #endregion
    } // Class ElementAddedReporter
} // NS
