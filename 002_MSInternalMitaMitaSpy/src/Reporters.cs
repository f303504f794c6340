using System;

using MS.Internal.Mita.Foundation;
using MS.Internal.Mita.Foundation.Waiters;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    ///     Base class for a notification-reciever for a single class of event.
    /// </summary>
    public abstract class Reporter : IDisposable
    {
        /// <summary>
        ///     Whene to send a Report event based on notification.
        /// </summary>
        public event EventHandler<ReportEventArgs> Report;

        /// <summary>
        ///     Release resources held by the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Notifies the instance to begin watching for events.
        /// </summary>
        public virtual void Start()
        {
            // The waiter is created lazily on the first Start and reused for later starts; it is
            // not recreated after Stop.
            if(waiter == null)
            {
                waiter = CreateWaiter();
            }
            
            // The state check makes repeated Start calls harmless; the handler is added only once.
            if(state == ReporterState.Stopped) 
            {
                waiter.Notify += waiterDelegate;
                state = ReporterState.Started;
            }
        }

        /// <summary>
        ///     Notifies the instance to stop watching for events.
        /// </summary>
        public virtual void Stop()
        {
            // Stop before any Start does nothing, since the state is still Stopped.
            if(state == ReporterState.Started) 
            {
                waiter.Notify -= waiterDelegate;
                state = ReporterState.Stopped;
            }

        }

        /// <summary>
        ///     Releases resources held by the instance. Inheriters can also override this
        /// to release additional resources.
        /// <para><em>Note: The client code <strong>must</strong> call the base class's 
        /// implementation as part of the override.</em></para>
        /// </summary>
        /// <param name="disposing">true when disposing of managed resources, false when disposing of
        /// native resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls harmless.
            if(!disposed)
            {
                // The waiter is disposed only on the managed path; on the finalizer path it is
                // just dropped.
                if(disposing && waiter != null) 
                {
                    waiter.Dispose();
                }
                
                // Set references to null.
                waiter = null;
                // Clearing the delegate means Start after Dispose would add a null handler; a
                // reporter must not be restarted once disposed.
                waiterDelegate = null;
                
                disposed = true;
            }
        }
        
        /// <summary>
        ///     Creates the underlying waiter that notifies the instance when an event
        /// occurs.
        /// </summary>
        /// <returns>An instance of <see cref="UIEventWaiter"/> to detect events.</returns>
        protected abstract UIEventWaiter CreateWaiter();
    
        /// <summary>
        ///     This is the default delegate associated with members of the underlying
        /// <see cref="UIEventWaiter"/>.
        /// </summary>
        /// <param name="sender">The notifier of the event.</param>
        /// <param name="e">Arguments for the event.</param>
        /// <remarks>For most event types, this will rebroadcase the assoicated <see cref="Report"/>
        /// event.</remarks>
        protected virtual void EventNotify(object sender, WaiterEventArgs e)
        {
            OnReport(new ReportEventArgs(e));
        }
        
        /// <summary>
        ///     The <see cref="UIEventWaiter"/> used to detect events.
        /// </summary> 
        protected UIEventWaiter Waiter
        {
            get { return waiter; }
        }
        
        /// <summary>
        ///     The current state of the instance.
        /// </summary>
        protected ReporterState State
        {
            get { return state; }
        }

        /// <summary>
        ///     Called when the Report event occurs. Inheritors override this method to modify
        /// default behavior.
        /// </summary>
        /// <param name="e">Arguments for the event.</param>
        protected virtual void OnReport(ReportEventArgs e)
        {
            // The event is read twice; a handler removed on another thread between the check and
            // the call would make this throw.
            if(Report != null)
            {
                Report(this, e);
            }
        }

        private bool disposed = false;
        private UIEventWaiter waiter;
        private ReporterState state = ReporterState.Stopped;
        private EventHandler<WaiterEventArgs> waiterDelegate;

        /// <summary>
        ///     Default-ctor.
        /// </summary>
        protected Reporter()
        {
            // One delegate instance is kept so that Stop removes exactly the handler that Start
            // added.
            waiterDelegate = new EventHandler<WaiterEventArgs>(EventNotify);
        }

    }
    
    /// <summary>
    ///     A <see cref="Reporter"/> to detect ToolTip Opened events.
    /// </summary>
    public class ToolTipOpenedReporter : Reporter
    {
        /// <summary>
        ///     Private <see cref="IReporterFactory"/> implenentation to centralize
        /// type references/making implementation details invisible.
        /// </summary>
        private class FactoryImplementation : IReporterFactory
        {
            /// <summary>
            ///     Implenentation of <see cref="IReporterFactory.Create(UIObject)"/> that
            /// instantiates a ToolTipOpenedReporter reporter.
            /// </summary>
            /// <param name="root">The <see cref="UIObject"/> for which to report events.</param>
            /// <returns>An instance of <see cref="Reporter"/> that reports events.</returns>
            public Reporter Create(UIObject root) 
            {
                return new ToolTipOpenedReporter(root);
            }
        }

        /// <summary>
        ///     Factory to create <see cref="Reporter"/>.
        /// </summary>
        public static IReporterFactory Factory {
            get {
                return factory;
            }
        }

        /// <summary>
        ///     Creates an instance to report on a specific EventType for a <see cref="UIObject"/>.
        /// </summary>
        /// <param name="root">The <see cref="UIObject"/> for which we're reporting events.</param>
        /// <remarks>Uses the default for search scope.</remarks>
        public ToolTipOpenedReporter(UIObject root) 
                : this(root, Scope.Descendants)
        {
        }

        /// <summary>
        ///     Creates an instance to report on a specific EventType for a <see cref="UIObject"/>
        /// and search scope.
        /// </summary>
        /// <param name="root">The <see cref="UIObject"/> for which we're reporting events.</param>
        /// <param name="scope">The <see cref="Scope"/> of search.</param>
        public ToolTipOpenedReporter(UIObject root, Scope scope) 
        {
            Validate.ArgumentNotNull(root, "root");

            this._root = root;
            this._scope = scope;
        }

        /// <summary>
        ///     Releases resources held by the instance.
        /// </summary>
        /// <param name="disposing">true when releasing managed resources, false when releasing native resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The base releases the waiter first; _root is cleared afterwards, so ToString throws
            // once disposed.
            base.Dispose(disposing);
            _root = null;
        }
        
        /// <summary>
        ///     Retrieve a string representation of the instance.
        /// </summary>
        public override string ToString()
        {
            return "ToolTip Opened events for " + _root.ToString();
        }

        /// <summary>
        ///     Creates the waiter.
        /// </summary>
        protected override UIEventWaiter CreateWaiter() 
        {       
            // The exclusion list is read each time a waiter is created, which happens only on the
            // first Start.
            return new ToolTipOpenedWaiter(_root, _scope, MitaSpyForm.Exclusions);
        }
        
        private UIObject _root;
        private Scope _scope;
        private static IReporterFactory factory = new FactoryImplementation();
    }
}
