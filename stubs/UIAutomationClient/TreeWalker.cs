// A stand-in for UI Automation's TreeWalker over the stand-in desktop: the view is the raw tree with the
// elements that fail the condition left out (their matching descendants take their place).
using System.Collections.Generic;

namespace System.Windows.Automation
{
	public sealed class TreeWalker
	{
		/// <summary>
		/// Only the raw view walker is given here. UI Automation also offers ControlViewWalker and
		/// ContentViewWalker, and its walkers have GetLastChild, GetPreviousSibling and Normalize.
		/// </summary>
		public static readonly TreeWalker RawViewWalker = new TreeWalker(Automation.RawViewCondition);

		readonly Condition condition;

		public TreeWalker(Condition condition)
		{
			if (condition == null)
				throw new ArgumentNullException("condition");
			this.condition = condition;
		}

		public AutomationElement GetParent(AutomationElement element)
		{
			Snapshot s = Desktop.Now();
			Win w = Known(s, element);
			while (w != null)
			{
				Win p = s.Find(w.Parent);
				if (p == null)
					return AutomationElement.RootElement;
				AutomationElement e = new AutomationElement(p.Hwnd);
				if (condition.Matches(e))
					return e;
				w = p;
			}
			return null;
		}

		public AutomationElement GetFirstChild(AutomationElement element)
		{
			Snapshot s = Desktop.Now();
			Known(s, element);
			return First(s, element.hwnd);
		}

		public AutomationElement GetNextSibling(AutomationElement element)
		{
			Snapshot s = Desktop.Now();
			Win w = Known(s, element);
			while (w != null)
			{
				List<Win> siblings = s.Children(w.Parent);
				for (int i = siblings.IndexOf(w) + 1; i < siblings.Count; i++)
				{
					AutomationElement e = new AutomationElement(siblings[i].Hwnd);
					if (condition.Matches(e))
						return e;
					e = First(s, siblings[i].Hwnd);
					if (e != null)
						return e;
				}
				Win p = s.Find(w.Parent);
				if (p == null || condition.Matches(new AutomationElement(p.Hwnd)))
					return null;
				w = p;
			}
			return null;
		}

		static Win Known(Snapshot s, AutomationElement element)
		{
			Win w = s.Find(element.hwnd);
			if (element.hwnd != 0 && w == null)
				throw new ElementNotAvailableException();
			return w;
		}

		// The first element of the view below parent.
		AutomationElement First(Snapshot s, int parent)
		{
			foreach (Win c in s.Children(parent))
			{
				AutomationElement e = new AutomationElement(c.Hwnd);
				if (condition.Matches(e))
					return e;
				e = First(s, c.Hwnd);
				if (e != null)
					return e;
			}
			return null;
		}
	}
}
