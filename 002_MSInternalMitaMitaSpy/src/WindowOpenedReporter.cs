/*
 * Reports windows opened under a UI root. The base Reporter gets its waiter from CreateWaiter,
 * which builds a WindowOpenedWaiter over the stored root and scope and skips
 * MitaSpyForm.Exclusions. No EventNotify override exists here, so event handling is left to
 * Reporter. The static Factory creates instances from a root alone.
 */
using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Waiters;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Create this class by calling Factory property
    /// </summary>
    public class WindowOpenedReporter : Reporter
    {
        private UIObject _root;
        private Scope _scope;

        #region Public Methods

        /// <summary>
        /// Defaults the search scope to the window's element children, and this is the only
        /// constructor the factory calls.
        /// </summary>
        public WindowOpenedReporter(UIObject root)
            : this(root, Scope.WindowElementChildren)
        {
        } // ctor

        /// <summary>
        /// Lets direct callers pick any Scope; the value is stored without checks and used each
        /// time a waiter is created.
        /// </summary>
        public WindowOpenedReporter(UIObject root, Scope scope)
        {
            Validate.ArgumentNotNull(root, "root");

            _root = root;
            _scope = scope;
        } // ctor

        #region overridden properties

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _root = null;
        }

        public override string ToString()
        {
            return "Window Opened events for " + _root.ToString();
        } // ToString

        protected override UIEventWaiter CreateWaiter()
        {
            return new WindowOpenedWaiter(_root, _scope, MitaSpyForm.Exclusions);
        } // CreateWaiter

        #endregion


        #region IReporterFactory Members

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
                return new WindowOpenedReporter(root);
            }
            #endregion
        }

        #endregion


        #endregion
    } // Class WindowOpenedReporter
} // NS
