using System;
using System.Drawing;

using ImeAutoInternal;

namespace MS.Internal.Mita.Input
{
	/// <summary>
	/// Summary description for CandidateWindow.
	/// </summary>
	public class CandidateWindow
	{
		/// <summary>
		/// The owning input method; CandidateItems and CandidateItem read its Behavior and Hwnd
		/// through this field.
		/// </summary>
		internal InputMethod inputMethod;
		/// <summary>
		/// Created on first use by Items and then kept for the life of this window object. It holds
		/// no candidate data, so it always reflects the live list.
		/// </summary>
		private CandidateItems items;

		/// <summary>
		/// Internal constructor of class CandidateWindow.
		/// </summary>
		/// <param name="inputMethod">
		/// The owner InputMethod object of the candidate window.
		/// </param>
		internal CandidateWindow(InputMethod inputMethod)
		{
			this.inputMethod = inputMethod;
			items = null;
		}
		/// <summary>
		/// Return a CandidateWindow object representing current candidate window.
		/// </summary>
		public static CandidateWindow Current
		{
			// Returns null when no candidate window is visible, and also when Behavior is neither
			// RegularProgrammatic nor DirectDrive. Callers must check for null before use.
			get
			{
				if (InputMethod.Current.Behavior == ExecutionBehavior.RegularProgrammatic)
				{
					if (NativeMethods.IaIsCandidateWindowVisible())
						return new CandidateWindow(InputMethod.Current);
					return null;
				}
				else if (InputMethod.Current.Behavior == ExecutionBehavior.DirectDrive)
				{
					if (ImeSharedInterface.InterfaceService.IsiIsCandidateWindowVisible())
					{
						// Instance the CandidateWindow object only when candidate list(s) is avaialble..
						return new CandidateWindow(InputMethod.Current);
					}
					// Return null if the candidate window does not exist.
					return null;
				}
				return null;
			}
		}

		/// <summary>
		/// A CandidateItems object representing all items in the candidate window.
		/// </summary>
		public CandidateItems Items
        {
            // The same CandidateItems instance is returned on every call. Count, Text and
            // SelectedIndex still query the window each time, so reusing it never serves stale
            // items.
            get
            {
                if(items == null)
                    items = new CandidateItems(this);
                return items;
            }
        }
		/// <summary>
		/// The rectangle of the candidate window.
		/// </summary>
		public Rectangle BoundingRectangle
		{
			// This always goes through the native calls, whatever the Behavior. It throws when no
			// window is visible, but returns an empty rectangle (0,0,0,0) when the window is
			// visible and its rectangle cannot be read.
			get
			{
				if (NativeMethods.IaIsCandidateWindowVisible())
				{
					NativeMethods.RECT r = new NativeMethods.RECT();
					if (NativeMethods.IaGetCandidateWindowRect(out r))
						return new Rectangle(r.left, r.top, r.Width, r.Height);
					return new Rectangle();
				}
				else
                    throw new ApplicationException("There is no candidate window on the desktop.");
			}
		}
		/// <summary>
		/// The InputMethod object which the candidate window belongs to.
		/// </summary>
		public InputMethod InputMethod
        {
            get
            {
                return inputMethod;
            }
        }
		/// <summary>
		/// Select the candidate item at the specified index.
		/// </summary>
		/// <param name="index">
		/// the zero-based index of the candidate item to select.
		/// </param>
		public void SelectItem(int index)
        {
			// With any Behavior other than these two, this method returns without doing anything
			// and without throwing.
			if (inputMethod.Behavior == ExecutionBehavior.RegularProgrammatic)
			{
				// Waits for the input method's window to go idle before checking visibility, so a
				// window that is still opening is not reported as missing.
				NativeMethods.IaWaitForInputIdle(inputMethod.Hwnd);
				if (NativeMethods.IaIsCandidateWindowVisible())
				{
					if (NativeMethods.IaSetCandidateItemsSelectedIndex(index) == false)
						throw new ApplicationException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed on NativeMethods.IaSetCandidateItemsSelectedIndex({0}).", index));
				}
				else
					throw new ApplicationException("There is no candidate window on the desktop.");
				// Waits again so the selection has reached the composition before the cache is
				// dropped. Otherwise the next read could reload the old text.
				NativeMethods.IaWaitForInputIdle(inputMethod.Hwnd);
				// Selecting a candidate changes the composition text, so the cached native
				// composition data is marked stale. The DirectDrive branch needs no such step
				// because that path reloads its data on every read.
				inputMethod.Composition.Invalidate();
			}
			else if (inputMethod.Behavior == ExecutionBehavior.DirectDrive)
			{
				if (ImeSharedInterface.InterfaceService.IsiIsCandidateWindowVisible())
				{
					if (ImeSharedInterface.InterfaceService.IsiSetCandidateItemsSelectedIndex(index) == false)
						throw new ApplicationException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Failed on InterfaceService.IsiSetCandidateItemsSelectedIndex({0}).", index));
				}
				else
					throw new ApplicationException("There is no candidate window.");
			}
        }
		/// <summary>
		/// Select the candidate item which indexed by itemText.
		/// </summary>
		/// <param name="itemText">
		/// The string which indicates the item to select.
		/// </param>
		public void SelectItem(string itemText)
        {
            // Find returns the first exact, case-sensitive match, or -1 when nothing matches. With
            // duplicate texts, the lowest index is the one selected.
            int index = Items.Find(itemText);
            if(index >= 0)
                SelectItem(index);
            else
                throw new ApplicationException(
                    String.Format(System.Globalization.CultureInfo.InvariantCulture, "Candidate item \"{0}\" is not found in the current list.", itemText)
                    );
        }
	}

	/// <summary>
	/// Summary description for CandidateItems.
	/// </summary>
	public class CandidateItems
    {
		/// <summary>
		/// The owning window; every property goes through its inputMethod to choose native or
		/// shared-interface calls.
		/// </summary>
		private CandidateWindow candidateWindow;

		/// <summary>
		/// Construcotr of class CandidateItems.
		/// </summary>
		/// <param name="candidateWindow">
		/// The owner(or parent) CandidateWindow object which the current CandidateItems object belongs to.
		/// </param>
		internal CandidateItems(CandidateWindow candidateWindow)
		{
			this.candidateWindow = candidateWindow;
		}
		/// <summary>
		/// Return number of candidate items in current candidate window.
		/// </summary>
		public int Count
		{
			// Throws when no window is visible or Behavior is unset, rather than returning 0. Only
			// a negative count from the call is clamped to 0.
			get
			{
				if (candidateWindow.inputMethod.Behavior == ExecutionBehavior.RegularProgrammatic)
				{
					if (NativeMethods.IaIsCandidateWindowVisible())
					{
						int cItems = NativeMethods.IaGetCandidateItemsCount();
						return cItems >= 0 ? cItems : 0;
					}
					else
						throw new ApplicationException("There is no candidate window on the desktop.");
				}
				else if (candidateWindow.inputMethod.Behavior == ExecutionBehavior.DirectDrive)
				{
					if (ImeSharedInterface.InterfaceService.IsiIsCandidateWindowVisible())
					{
						int cItems = ImeSharedInterface.InterfaceService.IsiGetCandidateItemsCount();
						return cItems >= 0 ? cItems : 0;
					}
					else
						throw new ApplicationException("There is no candidate window.");
				}
				else
					throw new ApplicationException("Failed - Behavior property has an empty value.");
			}
		}
		/// <summary>
		/// Return the one-based index of the current selected candidate item
		/// in current candidate window.
		/// </summary>
		public int SelectedIndex
		{
			// The fallback search below returns index + 1 and -1 when nothing matches. The value
			// from the direct calls is passed through unchanged.
			get
			{
				if (candidateWindow.inputMethod.Behavior == ExecutionBehavior.RegularProgrammatic)
				{
					if (NativeMethods.IaIsCandidateWindowVisible())
					{
						int selected = NativeMethods.IaGetCandidateItemsSelectedIndex();
						// A native result of -1 means the selection is unknown, so it is derived
						// from the composition instead. The DirectDrive branch has no such
						// fallback.
						if (selected == -1) // fall back to matching the current composition string
							selected = getSelectedIndex();
						return selected;
					}
					else
						throw new ApplicationException("There is no candidate window on the desktop.");
				}
				else if (candidateWindow.inputMethod.Behavior == ExecutionBehavior.DirectDrive)
				{
					if (ImeSharedInterface.InterfaceService.IsiIsCandidateWindowVisible())
					{
						return ImeSharedInterface.InterfaceService.IsiGetCandidateItemsSelectedIndex();
					}
					else
						throw new ApplicationException("There is no candidate window.");
				}
				else
					throw new ApplicationException("Failed - Behavior property has an empty value.");
			}
		}
		/// <summary>
		/// Index indexer of candidate items.
		/// </summary>
		public CandidateItem this[int index]
		{
			get
			{
				// Count is queried live on every access, so an index that was valid a moment ago
				// can throw once the list has shrunk.
				if (0 <= index && index < Count)
				{
					// The item stores only its position, not its text. Its Text is read from the
					// window at the time it is accessed.
					return new CandidateItem(candidateWindow, index);
				}
				else
				{
					throw new ArgumentOutOfRangeException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Specified index {0} is not within valid range.", index));
				}
			}
		}
		/// <summary>
		/// Function to find candidate item from candidate list by given text.
		/// </summary>
		/// <param name="itemText">
		/// The string to be find in candidate list.
		/// </param>
		public int Find(string itemText)
		{
			// The count is read once; if the list shrinks during the loop, reading Text for a
			// later index can fail.
			int itemsCount = Count;
			for (int index = 0; index < itemsCount; ++index)
			{
				if (this[index].Text == itemText)
					return index;
			}
			return -1;
		}
		// get selected index from current composition string
		private int getSelectedIndex()
		{
			// Scans clauses in order, and within each target-converted clause tries the candidates
			// in order. The first text match wins.
			if (!candidateWindow.InputMethod.Composition.IsEmpty)
			{
				int countOfClauses = candidateWindow.InputMethod.Composition.Clauses.Count;
				for (int i = 0; i < countOfClauses; ++i)
				{
					if (candidateWindow.InputMethod.Composition.Clauses[i].Status == ClauseStatus.TargetConverted)
					{
						int itemsCount = Count;
						for (int index = 0; index < itemsCount; ++index)
						{
							if (this[index].Text == candidateWindow.InputMethod.Composition.Clauses[i].Text)
								return index + 1;
						}
					}
				}
			}
			// Returned when the composition is empty, no clause is target-converted, or no
			// candidate text equals the clause text.
			return -1;
		}
    }


	/// <summary>
	/// Summary description for CandidateItem.
	/// </summary>
	public class CandidateItem
    {
		/// <summary>
		/// A zero-based position into the candidate list at the time this item was created.
		/// </summary>
		private int index;
		private CandidateWindow candidateWindow;

		/// <summary>
		/// Constructor of class CandidateItem.
		/// </summary>
		/// <param name="candidateWindow">
		/// The parent(owner) candidate window which contains this item.
		/// </param>
		/// <param name="index">
		/// the zero-based index of the current item.
		/// </param>
		internal CandidateItem(CandidateWindow candidateWindow, int index)
        {
            this.candidateWindow = candidateWindow;
            this.index = index;
        }
		/// <summary>
		/// The text of the current candidate item.
		/// </summary>
		public string Text
        {
            get
            {
				if (candidateWindow.inputMethod.Behavior == ExecutionBehavior.RegularProgrammatic)
				{
					if (NativeMethods.IaIsCandidateWindowVisible())
						return NativeMethods.IaGetCandidateItemText(index);
					throw new ApplicationException("There is no candidate window on the desktop.");
				}
				if (candidateWindow.inputMethod.Behavior == ExecutionBehavior.DirectDrive)
				{
					if (ImeSharedInterface.InterfaceService.IsiIsCandidateWindowVisible())
						return ImeSharedInterface.InterfaceService.IsiGetCandidateItemText(index);
					throw new ApplicationException("There is no candidate window on the desktop.");
				}
				throw new ApplicationException("Failed - Behavior property has an empty value.");
            }
        }

		/// <summary>
		/// Return the rectangle of current candidate item.
		/// </summary>
		public Rectangle BoundingRectangle
        {
            // Native only, regardless of Behavior. Unlike CandidateWindow.BoundingRectangle, a
            // failed rectangle read throws here instead of returning an empty rectangle.
            get
            {
                if (NativeMethods.IaIsCandidateWindowVisible())
                {
                    NativeMethods.RECT r = new NativeMethods.RECT();
                    if (NativeMethods.IaGetCandidateItemRect(index, out r))
                        return new Rectangle(r.left, r.top, r.Width, r.Height);
                    throw new ApplicationException("Failed on NativeMethods.IaGetCandidateItemRect().");
                }
                throw new ApplicationException("There is no candidate window on the desktop.");
            }
        }
		/// <summary>
		/// Click the current item.
		/// </summary>
		public void Click()
        {
		    NativeMethods.IaWaitForInputIdle(candidateWindow.inputMethod.Hwnd);
		    // The item rectangle is read after the idle wait, so the click lands where the item is
		    // currently drawn.
		    Rectangle r = this.BoundingRectangle;
		    // Clicks the centre of the item using integer division. For a rectangle at (100,200)
		    // sized 80x20, the click lands at (140,210).
		    Foundation.Mouse.Instance.Click(Foundation.MouseButtons.Left, r.Left + r.Width / 2, r.Top + r.Height / 2, Foundation.ModifierKeys.None);
		    NativeMethods.IaWaitForInputIdle(candidateWindow.inputMethod.Hwnd);
		    // A click can change the composition, so the cached native data is dropped after
		    // waiting for the input method to settle.
		    candidateWindow.inputMethod.Composition.Invalidate();
        }
		/// <summary>
		/// Click the current item.
		/// </summary>
		/// <param name="button">
		/// One of the Foundation.MouseButtons values that indicates, single or multiple
		/// buttons that are pressed or released, or the mouse wheel is rolled.
		/// </param>
		/// <param name="xOffset">
		/// x-coordinate of the Click point related to TopLeft corner of current
		/// candidate item's rectangle.
		/// </param>
		/// <param name="yOffset">
		/// y-coordinate of the Click point related to TopLeft corner of current
		/// candidate item's rectangle.
		/// </param>
		/// <param name="keyFlags">
		/// One of the Foundation.ModifierKeys values that indicates which
		/// modifier keys are pressed.
		/// </param>
		[CLSCompliant( false )]
		public void Click(MS.Internal.Mita.Foundation.MouseButtons button, int xOffset, int yOffset, MS.Internal.Mita.Foundation.ModifierKeys keyFlags)
        {
		    NativeMethods.IaWaitForInputIdle(candidateWindow.inputMethod.Hwnd);
		    Rectangle r = this.BoundingRectangle;
		    // The offsets are relative to the item's top-left corner and are not checked against
		    // its size. An offset beyond the width or height clicks outside the item.
		    Foundation.Mouse.Instance.Click(button, r.Left + xOffset, r.Top + yOffset, keyFlags);
		    NativeMethods.IaWaitForInputIdle(candidateWindow.inputMethod.Hwnd);
		    candidateWindow.inputMethod.Composition.Invalidate();
        }
		/// <summary>
		/// Click the current item.
		/// </summary>
		/// <param name="button">
		/// One of the Foundation.MouseButtons values that indicates, single or multiple
		/// buttons that are pressed or released, or the mouse wheel is rolled.
		/// </param>
		[CLSCompliant( false )]
		public void Click(MS.Internal.Mita.Foundation.MouseButtons button)
        {
		    NativeMethods.IaWaitForInputIdle(candidateWindow.inputMethod.Hwnd);
		    Rectangle r = this.BoundingRectangle;
		    Foundation.Mouse.Instance.Click(button, r.Left + r.Width / 2, r.Top + r.Height / 2, Foundation.ModifierKeys.None);
		    NativeMethods.IaWaitForInputIdle(candidateWindow.inputMethod.Hwnd);
		    candidateWindow.inputMethod.Composition.Invalidate();
        }
	}
}
