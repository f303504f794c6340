using System;
using System.Threading;
using System.Windows.Forms;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    /// Creates the reporter of one event kind for an element.
    /// </summary>
    public interface IReporterFactory
    {
        Reporter Create(UIObject root);
    }

    public enum ReporterState
    {
        Stopped,
        Started
    }

    /// <summary>
    /// A menu item that carries the reporter factory of its event kind.
    /// </summary>
    public class EventMenuItem : MenuItem
    {
        private IReporterFactory reporterFactory;

        public EventMenuItem(string text, IReporterFactory reporterFactory, EventHandler onClick)
            : base(text, onClick)
        {
            Validate.ArgumentNotNull(reporterFactory, "reporterFactory");
            this.reporterFactory = reporterFactory;
        }

        public IReporterFactory ReporterFactory
        {
            get { return reporterFactory; }
        }
    }

    /// <summary>
    /// The list of reports in an Events window. Reports arrive on event threads and are added on
    /// the UI thread.
    /// </summary>
    public class EventList : TreeView
    {
        public void AddReport(ReportEventArgs report)
        {
            Validate.ArgumentNotNull(report, "report");
            ThreadStart add = delegate()
            {
                EventNode node = new EventNode(report);
                Nodes.Add(node);
                node.EnsureVisible();
            };
            if (InvokeRequired)
            {
                BeginInvoke(add);
            }
            else
            {
                add();
            }
        }
    }
}
