// A stand-in for UI Automation's Automation class: the raw view condition and the events. While a handler is
// registered, a background thread watches the stand-in desktop; when it changed, the old and the new tree are
// compared and what changed is raised. Nothing is raised that no change caused. Structure changes are
// windows added or removed; a window, menu or tooltip opens when it appears or is shown, a window or tooltip
// closes when it goes or is hidden. The sender of an event about a window that went answers its properties as
// they were.
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Automation
{
	/// <summary>
	/// Delivers events by polling, not by push: each registration is copied under the lock on every
	/// cycle and gets only the events that Compare derives from two snapshots, so a handler hears
	/// of a change up to one poll interval after it happened.
	/// </summary>
	public static class Automation
	{
		public static readonly Condition RawViewCondition = Condition.TrueCondition;

		sealed class Reg
		{
			public AutomationEvent Event;
			public int Hwnd;
			public TreeScope Scope;
			public Delegate Handler;
			public AutomationProperty[] Properties;
		}

		static readonly List<Reg> regs = new List<Reg>();
		static Thread watcher;
		static Snapshot seen;

		public static void AddAutomationEventHandler(AutomationEvent eventId, AutomationElement element, TreeScope scope, AutomationEventHandler eventHandler)
		{
			Add(eventId, element, scope, eventHandler, null);
		}

		public static void RemoveAutomationEventHandler(AutomationEvent eventId, AutomationElement element, AutomationEventHandler eventHandler)
		{
			Remove(eventId, element, eventHandler);
		}

		public static void AddStructureChangedEventHandler(AutomationElement element, TreeScope scope, StructureChangedEventHandler eventHandler)
		{
			Add(AutomationElement.StructureChangedEvent, element, scope, eventHandler, null);
		}

		public static void RemoveStructureChangedEventHandler(AutomationElement element, StructureChangedEventHandler eventHandler)
		{
			Remove(AutomationElement.StructureChangedEvent, element, eventHandler);
		}

		public static void AddAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler eventHandler)
		{
			Add(AutomationElement.AutomationFocusChangedEvent, AutomationElement.RootElement, TreeScope.Subtree, eventHandler, null);
		}

		public static void RemoveAutomationFocusChangedEventHandler(AutomationFocusChangedEventHandler eventHandler)
		{
			Remove(AutomationElement.AutomationFocusChangedEvent, AutomationElement.RootElement, eventHandler);
		}

		public static void AddAutomationPropertyChangedEventHandler(AutomationElement element, TreeScope scope, AutomationPropertyChangedEventHandler eventHandler, params AutomationProperty[] properties)
		{
			Add(AutomationElement.AutomationPropertyChangedEvent, element, scope, eventHandler, properties);
		}

		public static void RemoveAutomationPropertyChangedEventHandler(AutomationElement element, AutomationPropertyChangedEventHandler eventHandler)
		{
			Remove(AutomationElement.AutomationPropertyChangedEvent, element, eventHandler);
		}

		static void Add(AutomationEvent eventId, AutomationElement element, TreeScope scope, Delegate handler, AutomationProperty[] properties)
		{
			if (eventId == null || element == null || handler == null)
				throw new ArgumentNullException();
			Reg r = new Reg();
			r.Event = eventId;
			r.Hwnd = element.hwnd;
			r.Scope = scope;
			r.Handler = handler;
			r.Properties = properties;
			lock (regs)
			{
				regs.Add(r);
				if (watcher == null)
				{
					seen = Desktop.Now();
					watcher = new Thread(Watch);
					watcher.IsBackground = true;
					watcher.Start();
				}
			}
		}

		static void Remove(AutomationEvent eventId, AutomationElement element, Delegate handler)
		{
			lock (regs)
				regs.RemoveAll(delegate(Reg r) { return r.Event.Id == eventId.Id && r.Hwnd == element.hwnd && r.Handler.Equals(handler); });
		}

		static void Watch()
		{
			while (true)
			{
				// The desktop is sampled every 150 ms, so a change that is made and undone between
				// two samples raises nothing here, whereas UI Automation raises events as
				// providers report them.
				Thread.Sleep(150);
				Reg[] current;
				Snapshot old, now = Desktop.Now();
				lock (regs)
				{
					if (regs.Count == 0)
					{
						watcher = null;
						return;
					}
					current = regs.ToArray();
					old = seen;
					seen = now;
				}
				if (now.Stamp != old.Stamp)
					Compare(old, now, current);
			}
		}

		static void Compare(Snapshot old, Snapshot now, Reg[] current)
		{
			Dictionary<int, bool> loaded = new Dictionary<int, bool>();
			foreach (Win w in now.All)
			{
				Win o = old.Find(w.Hwnd);
				AutomationElement e = new AutomationElement(w.Hwnd);
				if (o == null && (old.Find(w.Parent) != null || w.Parent == 0))
				{
					Raise(current, now, w, AutomationElement.StructureChangedEvent, e, new StructureChangedEventArgs(StructureChangeType.ChildAdded));
					if (w.Parent != 0)
						loaded[w.Parent] = true;
				}
				if (!w.Hidden && (o == null || o.Hidden))
					Kind(current, now, w, e, WindowPattern.WindowOpenedEvent, AutomationElement.MenuOpenedEvent, AutomationElement.ToolTipOpenedEvent);
			}
			// AsyncContentLoaded is always raised here with 100 percent complete, once for each
			// parent that gained a child, where UI Automation passes the state and percentage the
			// provider reports.
			foreach (int parent in loaded.Keys)
				Raise(current, now, now.Find(parent), AutomationElement.AsyncContentLoadedEvent, new AutomationElement(parent), new AsyncContentLoadedEventArgs(100));
			foreach (Win w in old.All)
			{
				Win n = now.Find(w.Hwnd);
				AutomationElement e = new AutomationElement(w.Hwnd, old);
				if (n == null && (now.Find(w.Parent) != null || w.Parent == 0))
					Raise(current, old, w, AutomationElement.StructureChangedEvent, e, new StructureChangedEventArgs(StructureChangeType.ChildRemoved));
				if (!w.Hidden && (n == null || n.Hidden))
					Kind(current, old, w, e, WindowPattern.WindowClosedEvent, null, AutomationElement.ToolTipClosedEvent);
			}
			Win focus = Focused(now), before = Focused(old);
			if (focus != null && (before == null || before.Hwnd != focus.Hwnd))
				Raise(current, now, focus, AutomationElement.AutomationFocusChangedEvent, new AutomationElement(focus.Hwnd), new AutomationFocusChangedEventArgs());
			foreach (Win w in now.All)
			{
				Win o = old.Find(w.Hwnd);
				if (o == null)
					continue;
				foreach (Reg r in current)
				{
					if (r.Properties == null || r.Event != AutomationElement.AutomationPropertyChangedEvent || !InScope(now, w, r, false))
						continue;
					foreach (AutomationProperty p in r.Properties)
					{
						object ov = AutomationElement.Value(old, o, p), nv = AutomationElement.Value(now, w, p);
						if (!StructuralComparisons.StructuralEqualityComparer.Equals(ov, nv))
							Call(r, new AutomationElement(w.Hwnd), new AutomationPropertyChangedEventArgs(p, ov, nv));
					}
				}
			}
		}

		// The window, menu or tooltip event of w coming or going (appearing or disappearing, shown or hidden); a null
		// event raises nothing.
		static void Kind(Reg[] current, Snapshot s, Win w, AutomationElement e, AutomationEvent window, AutomationEvent menu, AutomationEvent tip)
		{
			ControlType t = AutomationElement.TypeOf(w);
			AutomationEvent kind = t == ControlType.Menu ? menu : t == ControlType.ToolTip ? tip : t == ControlType.Window || w.Parent == 0 ? window : null;
			Raise(current, s, w, kind, e, new AutomationEventArgs(kind));
		}

		static Win Focused(Snapshot s)
		{
			foreach (Win w in s.All)
				if (w.Focus)
					return w;
			return null;
		}

		static void Raise(Reg[] current, Snapshot s, Win w, AutomationEvent eventId, AutomationElement sender, AutomationEventArgs args)
		{
			foreach (Reg r in current)
				if (r.Event == eventId && InScope(s, w, r, eventId == AutomationElement.StructureChangedEvent))
					Call(r, sender, args);
		}

		// Whether window w of snapshot s lies in the scope of registration r (structure changes: also when r's
		// element is the parent and its scope holds the element itself).
		static bool InScope(Snapshot s, Win w, Reg r, bool onParent)
		{
			if ((r.Scope & TreeScope.Element) != 0 && (w.Hwnd == r.Hwnd || onParent && w.Parent == r.Hwnd))
				return true;
			if ((r.Scope & TreeScope.Children) != 0 && w.Parent == r.Hwnd)
				return true;
			return (r.Scope & TreeScope.Descendants) != 0 && s.IsBelow(w.Hwnd, r.Hwnd);
		}

		static void Call(Reg r, AutomationElement sender, AutomationEventArgs args)
		{
			try
			{
				r.Handler.DynamicInvoke(sender, args);
			}
			catch (Exception)
			{
			}
		}
	}
}
