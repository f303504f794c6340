using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using MS.Internal.Mita.Foundation;

using NativeMethods = global::ImeAutoInternal.NativeMethods;

namespace MS.Internal.Mita.Input
{
    /// <summary>
    /// Language Bar is an IME UI singleton representing the IME switcher.
    /// </summary>
    public static class LanguageBar
    {
        /// <summary>
        /// TF_SFT_* language bar show flags. State reads and writes only these five bits, and any
        /// other bits in the flags are carried through unchanged.
        /// </summary>
        private const int TF_SFT_SHOWNORMAL = 0x00000001;
        private const int TF_SFT_DOCK       = 0x00000002;
        private const int TF_SFT_MINIMIZED  = 0x00000004;
        private const int TF_SFT_HIDDEN     = 0x00000008;
        private const int TF_SFT_DESKBAND   = 0x00000800;

        /// <summary>
        /// Language Bar visibility.
        /// 
        /// Query this property to get language bar visibility, set this property to explicitly
        /// control the language bar visibility.
        /// </summary>
        public static LanguageBarState State
        {
            get
            {
                int langbarShowFlags = 0;
                // Only the five masked bits decide the result. Exactly SHOWNORMAL maps to
                // Floating, and exactly HIDDEN maps to Hidden. Every other combination maps to
                // Minimized, including DOCK, MINIMIZED, DESKBAND, no bits set, or several bits
                // together. If the flags cannot be read, the result is None.
                int langbarShowFlagsMask = TF_SFT_SHOWNORMAL | TF_SFT_DOCK |
                                           TF_SFT_MINIMIZED | TF_SFT_HIDDEN |
                                           TF_SFT_DESKBAND;
                LanguageBarState languageBarState = LanguageBarState.None;

                if (NativeMethods.IaGetLangBarShowFlags(NativeMethods.IaGetFocusedHwnd(), out langbarShowFlags))
                {
                    if ((langbarShowFlags & langbarShowFlagsMask) == TF_SFT_SHOWNORMAL)
                    {
                        languageBarState = LanguageBarState.Floating;
                    }
                    else if ((langbarShowFlags & langbarShowFlagsMask) == TF_SFT_HIDDEN)
                    {
                        languageBarState = LanguageBarState.Hidden;
                    }
                    else
                    {
                        languageBarState = LanguageBarState.Minimized;
                    }
                }

                return languageBarState;
            }
            set
            {
                int langbarShowFlags = 0;
                // The current flags are read first so that unrelated bits survive. The five masked
                // bits are then cleared, and exactly one is set. Minimized is written as DESKBAND,
                // which the getter reads back as Minimized. Any value other than Floating or
                // Hidden, including None, takes the DESKBAND branch whenever the flags can be
                // read.
                int langbarShowFlagsMask = TF_SFT_SHOWNORMAL | TF_SFT_DOCK |
                                           TF_SFT_MINIMIZED | TF_SFT_HIDDEN |
                                           TF_SFT_DESKBAND;
                                           
                if (NativeMethods.IaGetLangBarShowFlags(NativeMethods.IaGetFocusedHwnd(), out langbarShowFlags))
                {
                    langbarShowFlags &= ~langbarShowFlagsMask;
                    if (value == LanguageBarState.Floating)
                    {
                        langbarShowFlags |= TF_SFT_SHOWNORMAL;
                    }
                    else if (value == LanguageBarState.Hidden)
                    {
                        langbarShowFlags |= TF_SFT_HIDDEN;
                    }
                    else // LanguageBarState.Minimized
                    {
                        langbarShowFlags |= TF_SFT_DESKBAND;
                    }
                    if (!NativeMethods.IaSetLangBarShowFlags(NativeMethods.IaGetFocusedHwnd(), langbarShowFlags))
                    {
                        throw new ApplicationException("Failed on NativeMethods.IaSetLangBarShowFlags()");                        
                    }
                }
                else if (value != LanguageBarState.None) // None is a no-op.
                {
                    // When the flags cannot be read, None is accepted without effect, and every
                    // other state throws.
                    throw new ApplicationException(
                        "Failed on NativeMethods.IaGetLangBarShowFlags(), " +
                        "looks like the language bar is currently not running.");
                }
            }
        }

        /// <summary>
        /// Language Bar visibility.
        /// </summary>
        public static bool Visible
        {
            get
            {
                // True when the language bar window handle is found and State is not Hidden.
                if (NativeMethods.IaFindLangbarWnd() != IntPtr.Zero && State != LanguageBarState.Hidden)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Language Bar bounding rectangle.
        /// </summary>
        public static Rectangle BoundingRectangle
        {
            get
            {
                IntPtr  hwnd = IntPtr.Zero;
                NativeMethods.RECT rect = new NativeMethods.RECT();
                // Stays an all-zero Rectangle when no language bar window is found.
                Rectangle rectangle = new Rectangle();
                
                hwnd = NativeMethods.IaFindLangbarWnd();
                if (hwnd != IntPtr.Zero)
                {
                    NativeMethods.GetWindowRect(hwnd, out rect);
                    rectangle = new Rectangle(rect.left, rect.top, rect.Width, rect.Height);
                }

                return rectangle;
            }
        }

        /// <summary>
        /// Language Bar buttons (each language bar button corresponds to a ITfLangBarItemButton item).
        /// </summary>
        public static LanguageBarItems Items
        {
            get
            {
                return new LanguageBarItems();
            }
        }

        /// <summary>
        /// Move Language Bar to a location on screen.
        /// </summary>
        /// <param name="x">X-coordinate to move the language bar to.</param>
        /// <param name="y">Y-coordinate to move the language bar to.</param>
        public static void Move(double x, double y)
        {
            // Does nothing unless the window exists and State is Floating. The current width and
            // height are kept. The double coordinates are truncated toward zero by the int cast;
            // for example, 10.9 becomes 10.
            IntPtr    hwnd       = NativeMethods.IaFindLangbarWnd();

            if (hwnd != IntPtr.Zero)
            {
                if (State == LanguageBarState.Floating)
                {
                    Rectangle rect = LanguageBar.BoundingRectangle;
                    NativeMethods.MoveWindow(hwnd, (int)x, (int)y, rect.Width, rect.Height, true);
                }
            }
        }
        
        /// <summary>
        /// Move Language Bar to a location on screen.
        /// </summary>
        /// <param name="pt">Point to move the language bar to.</param>
        public static void Move(Point pt)
        {
            Move(pt.X, pt.Y);
        }

        /// <summary>
        /// Move Language Bar to an alignment position on the desktop work area.
        /// </summary>
        /// <param name="alignment">Alignment to put the language bar at.</param>
        public static void Move(LanguageBarAlignment alignment)
        {
            // The work area is taken from the monitor that contains the bar's current top-left
            // corner. Left and top edges use 0, not the work area's left or top. Right and bottom
            // positions are clamped at 0; for example, a work-area right edge of 1920 and a bar
            // width of 300 give X = 1620. None and any unlisted alignment keep the current
            // location. The final Move ignores bars that are not floating.
            Rectangle     langBarRectangle      = LanguageBar.BoundingRectangle;
            NativeMethods.RECT       desktop_work_area     = new NativeMethods.RECT();
            Point         newLangBarLocation    = langBarRectangle.Location;

            // Retrieve desktop work area info of the monitor the language bar is on.
            NativeMethods.GetDesktopWorkAreaRect(langBarRectangle.Left, langBarRectangle.Top, out desktop_work_area);
            switch(alignment)
            {
                case LanguageBarAlignment.TopLeft:
                    newLangBarLocation.X = 0;
                    newLangBarLocation.Y = 0;
                    break;
                case LanguageBarAlignment.TopRight:
                    newLangBarLocation.X = Math.Max(0, desktop_work_area.right - langBarRectangle.Width);
                    newLangBarLocation.Y = 0;
                    break;
                case LanguageBarAlignment.BottomLeft:
                    newLangBarLocation.X = 0;
                    newLangBarLocation.Y = Math.Max(0, desktop_work_area.bottom - langBarRectangle.Height);
                    break;
                case LanguageBarAlignment.BottomRight:
                    newLangBarLocation.X = Math.Max(0, desktop_work_area.right - langBarRectangle.Width);
                    newLangBarLocation.Y = Math.Max(0, desktop_work_area.bottom - langBarRectangle.Height);
                    break;
            }

            LanguageBar.Move(newLangBarLocation);
        }

        /// <summary>
        /// Gets the currently-open language bar menu.
        /// </summary>
        /// <returns>The language bar menu if there is one currently open; null otherwise.</returns>
        public static LanguageBarMenu GetCurrentMenu()
        {
            // Returns null instead of throwing when no menu is open; the LanguageBarMenu
            // constructor throws in that case.
            if (NativeMethods.IaIsLangBarMenuVisible())
                return new LanguageBarMenu();

            return null;
        }
    }

    /// <summary>
    /// Collection of LanguageBarItem objects.
    /// </summary>
    public sealed class LanguageBarItems
    {
        /// <summary>
        /// Hidden bit in each item's status word. The constructor recomputes it from the item's
        /// bounding rectangle.
        /// </summary>
        private const int TF_LBI_STATUS_HIDDEN = 0x00000001;

        System.Collections.ArrayList items;

        /// <summary>
        /// Do not call. Use LanguageBar.Items.
        /// </summary>
        internal LanguageBarItems()
        {
            // At most 64 items are requested, and only the first `fetched` entries are visited.
            NativeMethods.TF_LANGBARITEMINFO[] langbarItemInfo = new NativeMethods.TF_LANGBARITEMINFO[64];
                    // Maximum language bar items: 64 should be plenty.
            int[]      languageBarItemStatus = new int[64];  
            int    fetched = 0; 
            
            this.items = new System.Collections.ArrayList();                                
            
            // The collection is a snapshot taken at construction. Each item keeps its position in
            // this enumeration as the index it passes to later native calls.
            if (NativeMethods.IaGetLangBarItemsInfo(NativeMethods.IaGetFocusedHwnd(), langbarItemInfo, languageBarItemStatus, 64, out fetched))
            {
                NativeMethods.RECT rect = new NativeMethods.RECT();
                for(int i = 0; i < fetched; ++i)
                {
                    if (NativeMethods.IaGetLangBarItemBoundingRectangle2(NativeMethods.IaGetFocusedHwnd(), i, out rect))
                    {
                        // An all-zero rectangle marks the item hidden, overriding the status the
                        // enumeration reported. A non-zero rectangle clears the hidden bit.
                        if (rect.left == 0 && rect.top == 0 && rect.Width == 0 && rect.Height ==0)
                        {
                            languageBarItemStatus[i] |= TF_LBI_STATUS_HIDDEN;
                        }
                        else
                        {
                            languageBarItemStatus[i] &= ~TF_LBI_STATUS_HIDDEN;
                        }
                    }
                    else
                    {
                        // can't get the bounding rectangle info to figure out the visibility of the item from there
                        // so we just set the visibility to invisible.
                        languageBarItemStatus[i] |= TF_LBI_STATUS_HIDDEN;
                    }

                    this.items.Add(new LanguageBarItem(i, langbarItemInfo[i], languageBarItemStatus[i]));
                }
            }
            else
            {
                // Unlike LanguageBarMenuItems, a failed enumeration here throws instead of
                // yielding an empty collection.
                throw new ApplicationException("Failed on NativeMethods.IaGetLangBarItemsInfo()");
            }
        }

        /// <summary>
        /// Number of LanguageBarItem objects in this collection.
        /// </summary>
        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }       

        /// <summary>
        /// Indexer, get LanguageBarItem by index.
        /// </summary>
        /// <param name="index">Index.</param>
        public LanguageBarItem this[int index]
        {
            get
            {
                // Any index outside 0 to Count-1 throws ArgumentOutOfRangeException.
                if ((0 <= index) && (index < this.items.Count))
                {
                    return (LanguageBarItem)this.items[index];
                }
                else
                {
                    throw(new System.ArgumentOutOfRangeException("index", index, "Invalid parameter"));
                }
            }                        
        }

        /// <summary>
        /// Indexer, get LanguageBarItem by LanguageBarItem's itemGuid.
        /// </summary>
        /// <param name="itemGuid">ItemGuid.</param>
        public LanguageBarItem this[System.Guid itemGuid]
        {
            get
            {
                // Find returns -1 when the GUID is absent, and the range check turns that into
                // ArgumentOutOfRangeException.
                int index = this.Find(itemGuid);
                if ((0 <= index) && (index < this.items.Count))
                {
                    return (LanguageBarItem)this.items[index];
                }
                else
                {
                    throw(new System.ArgumentOutOfRangeException("itemGuid", itemGuid, "Invalid parameter"));
                }
            }                        
        }

        /// <summary>
        /// Find a LanguageBarItem by LanguageBarItem's itemGuid, return the index in the Items collection.
        /// </summary>
        /// <param name="itemGuid">ItemGuid.</param>
        public int Find(System.Guid itemGuid)
        {
            // The loop does not stop at the first match, so with duplicate GUIDs the highest index
            // is returned. The result is -1 when nothing matches.
            int result = -1;

            for (int i = 0; i < this.items.Count; ++i)
            {
                if (((LanguageBarItem)this.items[i]).ItemGuid == itemGuid)
                {
                    result = i;
                }
            }

            return result;
        }

        /// <summary>
        /// Find a LanguageBarItem by LanguageBarItem's name or display text, return the index in the Items collection.
        /// </summary>
        /// <param name="text">Text.</param>
        public int Find(string text)
        {
            // Matches either Name or Text with case-sensitive ordinal equality, and the last match
            // wins. Text is queried natively for each item and throws if that query fails.
            int result = -1;

            for (int i = 0; i < this.items.Count; ++i)
            {
            
                if ((((LanguageBarItem)this.items[i]).Name == text) ||
                    (((LanguageBarItem)this.items[i]).Text == text))
                {
                    result = i;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// LanguageBarItem corresponds to ITfLangBarItemButton item.
    /// </summary>
    public sealed class LanguageBarItem
    {
        int internalIndex;
        NativeMethods.TF_LANGBARITEMINFO itemInfo;
        int itemStatus;

        /// <summary>
        /// internalIndex is the item's position in the native enumeration, and every native call on
        /// this item uses it.
        /// </summary>
        internal LanguageBarItem(int internalIndex, NativeMethods.TF_LANGBARITEMINFO itemInfo, int itemStatus)
        {
            this.internalIndex = internalIndex;
            this.itemInfo      = itemInfo;
            this.itemStatus    = itemStatus;
        }

        /// <summary>
        /// Get or set visibility of a language bar item.
        /// </summary>
        public bool Visible
        {
            get
            {
                // If the visibility query fails, this throws. When both queries succeed, the
                // rectangle decides the result: an all-zero rectangle means false and any other
                // rectangle means true. If the rectangle query fails, the result is false.
                bool visible = false;
                if (NativeMethods.IaIsLangBarItemVisible(NativeMethods.IaGetFocusedHwnd(), this.internalIndex, out visible))
                {
                    NativeMethods.RECT rect = new NativeMethods.RECT();
                    if (NativeMethods.IaGetLangBarItemBoundingRectangle2(NativeMethods.IaGetFocusedHwnd(), this.internalIndex, out rect))
                    {
                        if (visible)
                        {
                            // Since TIP may lie about the visibility of language bar items,
                            // we'll use the bounding rectangle as an extra indicator.
                            if (rect.left == 0 && rect.top ==0 && rect.Width == 0 && rect.Height == 0)
                            {
                                visible = false;
                            }
                        }
                        else
                        {
                            // Since TIP may lie about the visibility of language bar items,
                            // we'll use the bounding rectangle as an extra indicator.
                            if (!(rect.left == 0 && rect.top ==0 && rect.Width == 0 && rect.Height == 0))
                            {
                                visible = true;
                            }
                        }
                    }
                    else
                    {
                        // get bounding rectangle failed, can't determine item's visibility from here.
                        visible = false;
                    }

                    return visible;
                }
                else
                {
                    throw new ApplicationException("Failed on NativeMethods.IaIsLangBarItemVisible()");
                }
            }
            set
            {
                // Throws ApplicationException when the native call reports failure.
                if (!NativeMethods.IaShowLangBarItem(NativeMethods.IaGetFocusedHwnd(), this.internalIndex, value))
                {
                    throw new ApplicationException("Failed on NativeMethods.IaShowLangBarItem()");
                }            
            }
        }
        
        /// <summary>
        /// Get name of a language bar item.
        /// </summary>
        public string Name
        {
            get
            {
                return this.itemInfo.szDescription;
            }
        }

        /// <summary>
        /// Get text shown on a language bar item button.
        /// </summary>
        public string Text
        {
            get
            {
                // Button text is read into a 100-character buffer.
                StringBuilder buff = new StringBuilder(100);
                if (NativeMethods.IaGetLangBarItemButtonText(NativeMethods.IaGetFocusedHwnd(), this.internalIndex, buff, buff.Capacity))
                {
                    return buff.ToString();
                }
                else
                {
                    throw new ApplicationException("Failed on NativeMethods.IaGetLangBarItemButtonText()");
                }
            }
        }
                
        /// <summary>
        /// Get GUID of the language bar item.
        /// </summary>
        public Guid ItemGuid
        {
            get
            {
                return this.itemInfo.guidItem;
            }
        }

        /// <summary>
        /// Get language bar item bounding rectangle.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                NativeMethods.RECT rect = new NativeMethods.RECT();
                if (NativeMethods.IaGetLangBarItemBoundingRectangle2(NativeMethods.IaGetFocusedHwnd(), this.internalIndex, out rect))
                {
                    return new Rectangle(rect.left, rect.top, rect.Width, rect.Height);
                }

                // An empty Rectangle is returned on failure, and Click then sends no mouse input.
                return new Rectangle();
            }
        }

        /// <summary>
        /// Click a language bar button.
        /// </summary>
        public void Click()
        {
            // Waits for input idle before and after the click so the target has finished
            // processing. The click lands at the centre of the rectangle using integer division;
            // for example, Left 100 and Width 25 give X 112.
            IntPtr  hwnd = NativeMethods.IaGetFocusedHwnd();
            NativeMethods.IaWaitForInputIdle(hwnd);
            Rectangle rect = BoundingRectangle;

            if (!rect.IsEmpty)
            {
                Mouse.Instance.Click(MouseButtons.Left, rect.Left + rect.Width/2, rect.Top + rect.Height/2, ModifierKeys.None);
            }
            NativeMethods.IaWaitForInputIdle(hwnd);
        }
    }

    /// <summary>
    /// Collection of LanguageBarMenuItem objects.
    /// </summary>
    public sealed class LanguageBarMenu
    {
        LanguageBarMenuItems menuItems;

        internal LanguageBarMenu()
        {
            // Throws when no language bar menu is open. LanguageBar.GetCurrentMenu checks this
            // first and returns null instead.
            if (!NativeMethods.IaIsLangBarMenuVisible())
                throw new ApplicationException("LanguageBarMenu constructor should not be called when there is no language bar menu on the desktop.");

            this.menuItems = new LanguageBarMenuItems();
        }

        /// <summary>
        /// Get the bounding rectangle of the language bar menu.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                NativeMethods.RECT rect = new NativeMethods.RECT();
                
                if (NativeMethods.IaGetLangBarMenuRect(out rect))
                    return new Rectangle(rect.left, rect.top, rect.Width, rect.Height);

                // Reached when the menu rectangle cannot be read, for example after the menu has
                // closed.
                throw new ApplicationException("Failed on NativeMethods.IaGetLangBarMenuRect() - LanguageBarMenu.BoundingRectangle should not be used when there is no language bar menu on the desktop.");
            }
        }

        /// <summary>
        /// Get the menu items in the language bar menu.
        /// </summary>
        public LanguageBarMenuItems Items
        {
            get
            {
                return this.menuItems;
            }
        }
    }

    /// <summary>
    /// Collection of language bar menu items.
    /// </summary>
    public sealed class LanguageBarMenuItems
    {
        System.Collections.ArrayList items;

        internal LanguageBarMenuItems()
        {
            if (!NativeMethods.IaIsLangBarMenuVisible())
                throw new ApplicationException("LanguageBarMenuItems constructor should not be called when there is no language bar menu on the desktop.");

            int count = 0;
        
            this.items = new System.Collections.ArrayList();
        
            // A failed count query or a count of zero leaves the collection empty, without
            // throwing.
            if (NativeMethods.IaGetLangBarMenuItemCount(out count))
            {
                for(int i = 0; i < count; ++i)
                {
                    this.items.Add(new LanguageBarMenuItem(i));
                }          
            }
        }

        /// <summary>
        /// The number of menu items.
        /// </summary>
        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        /// <summary>
        /// Indexer, returns a menu item.
        /// </summary>
        /// <param name="index">Index.</param>
        public LanguageBarMenuItem this[int index]
        {
            get
            {
                if ((0 <= index) && (index < this.items.Count))
                {
                    return (LanguageBarMenuItem)this.items[index];
                }
                else
                {
                    throw(new System.ArgumentOutOfRangeException("index", index, "Index is out of valid range."));
                }
            }
        }
    }

    /// <summary>
    /// Language bar menu item.
    /// </summary>
    public sealed class LanguageBarMenuItem
    {
        /// <summary>
        /// Capacity in characters of the buffer used to read a menu item's text.
        /// </summary>
        private const int MAX_MENU_ITEM_TEXT_LENGTH = 300;

        /// <summary>
        /// Position of the item in the menu open when the collection was built. Every native query
        /// uses it again.
        /// </summary>
        int index;
        
        internal LanguageBarMenuItem(int index)
        {
            this.index = index;
        }

        /// <summary>
        /// Get the text shown on a menu item.
        /// </summary>
        public string Text
        {
            get
            { 
                StringBuilder buf = new StringBuilder(MAX_MENU_ITEM_TEXT_LENGTH);
                if (NativeMethods.IaGetLangBarMenuItemText(this.index, buf, buf.Capacity))
                {
                    return buf.ToString();
                }
                else
                {
                    throw new ApplicationException("Failed on NativeMethods.IaGetLangBarMenuItemText()");
                }
            }
        }

        /// <summary>
        /// Get the bounding rectangle of the language bar menu item.
        /// </summary>
        public Rectangle BoundingRectangle
        {
            get
            {
                NativeMethods.RECT rect = new NativeMethods.RECT();
                if (NativeMethods.IaGetLangBarMenuItemRect(this.index, out rect))
                {
                    return new Rectangle(rect.left, rect.top, rect.Width, rect.Height);
                }
                else
                {
                    throw new ApplicationException("Failed on NativeMethods.IaGetLangBarMenuItemRect()");
                }
            }
        }
        
        /// <summary>
        /// Click this language bar menu item (mouse down + mouse up).
        /// 
        /// Note that if no language bar menu is opened on the desktop, calling
        /// this method will result in an unhandled exception.
        /// </summary>
        public void Click()
        {
            // Same sequence as LanguageBarItem.Click. Here, however, BoundingRectangle throws when
            // the rectangle cannot be read, whereas the item version returns an empty one and
            // skips the click.
            IntPtr  hwnd = NativeMethods.IaGetFocusedHwnd();
            NativeMethods.IaWaitForInputIdle(hwnd);
            Rectangle rect = BoundingRectangle;

            if (!rect.IsEmpty)
            {
                Mouse.Instance.Click(MouseButtons.Left, rect.Left + rect.Width/2, rect.Top + rect.Height/2, ModifierKeys.None);
            }
            NativeMethods.IaWaitForInputIdle(hwnd);
        }
    }
}
