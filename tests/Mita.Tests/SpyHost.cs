using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MS.Internal.Mita.MitaSpy;

namespace Mita.Tests
{
    /// <summary>
    /// Starts the spy as Program.Main does, on a stand-in desktop file of its own (PID in the text
    /// is this process, APP and OTHER two child processes the spy may look at), and closes it on Dispose.
    /// </summary>
    internal sealed class SpyHost : IDisposable
    {
        public readonly string Dir;
        public readonly string Desktop;
        public readonly Process App;
        public readonly Process Other;
        public MitaSpyForm Form;
        private static Thread ui;
        private static BlockingCollection<Action> runs = new BlockingCollection<Action>();
        private ManualResetEvent closed = new ManualResetEvent(false);
        private Exception failure;
        private int writes;

        public SpyHost(string desktop)
        {
            Dir = Path.Combine(Path.GetTempPath(), "spy" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            Desktop = Path.Combine(Dir, "desktop.txt");
            App = Process.Start(new ProcessStartInfo("sleep", "300") { UseShellExecute = false });
            Other = Process.Start(new ProcessStartInfo("sleep", "300") { UseShellExecute = false });
            WriteDesktop(desktop);
            Environment.SetEnvironmentVariable("MITA_DESKTOP", Desktop);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            // Mono's file dialogs start on the desktop folder and refuse a name while it is missing.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

            ManualResetEvent shown = new ManualResetEvent(false);
            lock (runs)
            {
                if (ui == null)
                {
                    // One UI thread for every spy the tests start: the spy's dialogs and
                    // highlighter are singletons that stay bound to the thread that made them.
                    ui = new Thread(delegate()
                    {
                        Application.EnableVisualStyles();
                        while (true)
                        {
                            runs.Take()();
                        }
                    });
                    ui.IsBackground = true;
                    ui.SetApartmentState(ApartmentState.STA);
                    ui.Start();
                }
            }
            runs.Add(delegate
            {
                try
                {
                    Form = new MitaSpyForm();
                    Form.Shown += delegate { shown.Set(); };
                    Application.Run(Form);
                }
                catch (Exception e)
                {
                    failure = e;
                    shown.Set();
                }
                closed.Set();
            });
            if (!shown.WaitOne(60000) || failure != null)
            {
                throw new InvalidOperationException("the spy did not start", failure);
            }
        }

        /// <summary>Rewrites the desktop file (the stand-in sees a change by size or time).</summary>
        public void WriteDesktop(string desktop)
        {
            Thread.Sleep(20);
            File.WriteAllText(Desktop, desktop.Replace("APP", App.Id.ToString()).Replace("OTHER", Other.Id.ToString()).Replace("PID", Process.GetCurrentProcess().Id.ToString()));
            File.SetLastWriteTime(Desktop, DateTime.Now.AddSeconds(++writes));
        }

        public void Ui(Action action)
        {
            Form.Invoke(action);
        }

        public T Ui<T>(Func<T> function)
        {
            return (T)Form.Invoke(function);
        }

        /// <summary>A private field of the form (its controls).</summary>
        public T Field<T>(string name)
        {
            return (T)typeof(MitaSpyForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        /// <summary>Calls a private method of the form or of one of its controls.</summary>
        public static object Call(object target, string name, params object[] args)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (method != null)
                {
                    return method.Invoke(target, args);
                }
            }
            throw new MissingMethodException(target.GetType().Name, name);
        }

        /// <summary>Waits until the work queue has run everything queued, then for the UI thread.</summary>
        public void WaitIdle()
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            do
            {
                Thread.Sleep(100);
                Ui(delegate { });
            }
            while (!MitaSpyForm.WorkQueue.IsEmpty() && DateTime.Now < end);
            Ui(delegate { });
        }

        /// <summary>Waits for a condition checked on the UI thread.</summary>
        public bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!Ui(condition))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            if (Form != null && Form.IsHandleCreated && !Form.IsDisposed)
            {
                Form.BeginInvoke(new MethodInvoker(Form.Close));
            }
            if (!closed.WaitOne(30000))
            {
                throw new TimeoutException("the spy did not close");
            }
            App.Kill();
            Other.Kill();
        }
    }
}
