using System;
using System.Drawing;

using ImeAutoInternal;

namespace MS.Internal.Mita.Input
{
	/// <summary>
	/// Summary description for Composition.
	/// </summary>
	public class Composition
	{
		/// <summary>
		/// Starts with cacheIsValid false, so the first read loads from the input method.
		/// </summary>
		internal Composition(InputMethod inputMethod)
		{
			this.inputMethod = inputMethod;
			cacheIsValid = false;
			clauses = null;
		}

		/// <summary>
		/// Invalidate the content of current composition, requiring the next access to refresh.
		/// </summary>
		internal void Invalidate()
		{
			// Only the RegularProgrammatic path uses this flag; DirectDrive reloads on every call.
			cacheIsValid = false;
		}

		/// <summary>
		/// Load the current composition data.
		/// </summary>
		internal void LoadCompositionData()
        {
			// Native data is fetched only when the cache is stale, so repeated property reads do
			// not cost a round trip each.
			if (inputMethod.behavior == ExecutionBehavior.RegularProgrammatic
	            && !cacheIsValid)
            {
                NativeMethods.IaWaitForInputIdle(inputMethod.Hwnd);
                if (NativeMethods.IaGetCompositionStatus(inputMethod.Hwnd, out compData))
                {
                    cacheIsValid = true;
                }
                else
                {
                    // A failed read still marks the cache valid, with an all-default structure.
                    // Later reads see an empty composition until Invalidate is called, instead of
                    // retrying the call on every read.
                    cacheIsValid = true;
                    compData = new NativeMethods.IA_COMPOSITION();
                }
            }
			// No cache applies here: shared-interface data is read again on every call, and
			// replaced with a default structure when the read fails.
			if (inputMethod.behavior == ExecutionBehavior.DirectDrive)
            {
				if (ImeSharedInterface.InterfaceService.IsiGetCompositionStatus(inputMethod.Hwnd, out compDataForISI))
				{
				}
			    else
			    {
				    compDataForISI = new ImeSharedInterface.InterfaceService.ISI_COMPOSITION();
				}
            }
		}

		/// <summary>
		/// Determine if the composition is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				LoadCompositionData();
				if (inputMethod.behavior == ExecutionBehavior.RegularProgrammatic)
				{
					// An empty composition is judged by character count alone; after a failed load
					// this is the default value, so the composition reports empty.
					if (this.compData.cchText == 0)
						return true;
					return false;
				}
				else if (inputMethod.behavior == ExecutionBehavior.DirectDrive)
				{
					if (this.compDataForISI.cchText == 0)
						return true;
					return false;
				}
				// An unset Behavior reports the composition as non-empty.
				return false;
			}
		}

		/// <summary>
		/// The clauses of current composition.
		/// </summary>
		public CompositionClauses Clauses
        {
            // Created once and reused; clause data comes from the composition's cache on each
            // access.
            get
            {
                if(clauses == null)
                    clauses = new CompositionClauses(this);
                return clauses;
            }
        }

		/// <summary>
		/// The text of the composition. Exclude reading text.
		/// </summary>
		public string Text
		{
			get
			{
				LoadCompositionData();
				if (inputMethod.behavior == ExecutionBehavior.RegularProgrammatic) {
					return compData.szText;
				} else if (inputMethod.behavior == ExecutionBehavior.DirectDrive) {
					return compDataForISI.szText;
				} else {
					return "";
				}
			}
		}

		/// <summary>
		/// The reading text of the composition.
		/// </summary>
		public string ReadingText
		{
			get
			{
				LoadCompositionData();
				if (inputMethod.behavior == ExecutionBehavior.RegularProgrammatic) {
					return compData.szReadingText;
				} else if (inputMethod.behavior == ExecutionBehavior.DirectDrive) {
					return compDataForISI.szReadingText;
				} else {
					return "";
				}
			}
		}
		/// <summary>
		/// The font of the composition.
		/// </summary>
		public System.Drawing.Font Font
		{
			get
			{
				return null; // It is not available now.
			}
		}

		/// <summary>
		/// The bounding rectangle of the composition.
		/// </summary>
		public Rectangle BoundingRectangle
        {
            get
            {
                LoadCompositionData();
                // Only the native data has a rectangle; under DirectDrive it is loaded here.
                if (inputMethod.behavior == ExecutionBehavior.DirectDrive)
                    NativeMethods.IaGetCompositionStatus(inputMethod.Hwnd, out compData);
                return new Rectangle(compData.rcTextExt.left, compData.rcTextExt.top, compData.rcTextExt.Width, compData.rcTextExt.Height);
            }
        }

		/// <summary>
		/// The TextRange object of the composition.
		/// </summary>
		public InputTextRange TextRange
		{
			get
			{
				return null; // It is not available now.
			}
		}

		/// <summary>
		/// The caret object of current composition.
		/// </summary>
		public CompositionCaret Caret
		{
			get
			{
				// A new caret object is made on each access; it holds only a reference back to
				// this composition.
				return new CompositionCaret(this);
			}
		}

		/// <summary>
		/// Cached composition data and the owner inputMethod object of current composition.
		/// </summary>
		internal ImeAutoInternal.NativeMethods.IA_COMPOSITION compData;
		internal ImeSharedInterface.InterfaceService.ISI_COMPOSITION compDataForISI;
		internal InputMethod inputMethod;
        private bool cacheIsValid;
        private CompositionClauses clauses;
	}


	/// <summary>
	/// Summary description for CompositionClauses.
	/// </summary>
	public class CompositionClauses
    {
		/// <summary>
		/// Construct function of the class.
		/// </summary>
		/// <param name="composition">
		/// the composition object which the clause object belongs to.
		/// </param>
		internal CompositionClauses(Composition composition)
		{
			this.composition = composition;
		}

		/// <summary>
		/// the count of clauses in the composition.
		/// </summary>
		public int Count
        {
            get
            {
                // Refreshes the cache first, so the count follows the latest load.
                composition.LoadCompositionData();
				if (composition.inputMethod.behavior == ExecutionBehavior.RegularProgrammatic)
					return composition.compData.cClauses;
				else if (composition.inputMethod.behavior == ExecutionBehavior.DirectDrive)
					return composition.compDataForISI.cClauses;
				return 0;
            }
        }
		/// <summary>
		/// the index of selected clause in the composition.
		/// </summary>
		public int SelectedIndex
        {
             get
             {
                 // -1 is returned when no clause is a target. When several are, the last one wins
                 // because the loop does not stop at the first match.
                 int selectedClause = -1;
                 // Count and Status are re-evaluated on each pass, each loading composition data;
                 // with the native cache that only costs a reload after Invalidate.
                 for (int i = 0; i < this.Count; i++)
                 {
                     if (this[i].Status == ClauseStatus.TargetConverted ||
                         this[i].Status == ClauseStatus.TargetNotConverted)
                         selectedClause = i;
                 }
                 return selectedClause;
             }
        }

		/// <summary>
		/// Index indexer of clauses delegation.
		/// </summary>
		public CompositionClause this[int index]
		{
			get
			{
				// The index is not checked here. Text and ReadingText return "" for an index
				// outside the range, and StartCP throws.
				return new CompositionClause(this.composition, index);
			}
		}

		/// <summary>
		/// internal defined composition object which contains current clause.
		/// </summary>
		private Composition composition;
	}

	/// <summary>
	/// Summary description for CompositionClause.
	/// </summary>
	public class CompositionClause
    {
		/// <summary>
		/// internally used constructor.
		/// </summary>
		/// <param name="composition">
		/// Composition object which the current Clause belongs to.
		/// </param>
		/// <param name="clauseIndex">
		/// Index of the Clause in the Clauses array of composition.
		/// </param>
		internal CompositionClause(Composition composition, int clauseIndex)
        {
            this.composition = composition;
            this.clauseIndex = clauseIndex;
        }

		/// <summary>
		/// The text of the clause.
		/// </summary>
		public string Text
        {
            get
            {
                this.composition.LoadCompositionData();
				if (composition.inputMethod.behavior == ExecutionBehavior.RegularProgrammatic)
				{
					if (0 <= this.clauseIndex && this.clauseIndex < this.composition.compData.cClauses)
						return this.composition.compData.GetClauseText(this.clauseIndex);
					return "";
				}
				else if (composition.inputMethod.behavior == ExecutionBehavior.DirectDrive)
				{
					if (0 <= this.clauseIndex && this.clauseIndex < this.composition.compDataForISI.cClauses)
						return this.composition.compDataForISI.GetClauseText(this.clauseIndex);
					return "";
				}
				return "";
            }
        }
		/// <summary>
		/// The reading text of the clause.
		/// </summary>
		public string ReadingText
		{
			get
			{
				this.composition.LoadCompositionData();
					if (composition.inputMethod.behavior == ExecutionBehavior.RegularProgrammatic)
				{
					if (0 <= this.clauseIndex && this.clauseIndex < this.composition.compData.cClauses)
						return this.composition.compData.GetClauseReadingText(this.clauseIndex);
					return "";
				}
				else if (composition.inputMethod.behavior == ExecutionBehavior.DirectDrive)
				{
					if (0 <= this.clauseIndex && this.clauseIndex < this.composition.compDataForISI.cClauses)
						return this.composition.compDataForISI.GetClauseReadingText(this.clauseIndex);
					return "";
				}
				return "";
			}
		}
		/// <summary>
		/// The status of the clause.
		/// </summary>
		public ClauseStatus Status
        {
            get
            {
               // Any attribute value without a matching case keeps this default of Input.
               ClauseStatus status = ClauseStatus.Input;
               this.composition.LoadCompositionData();
				if (composition.inputMethod.behavior == ExecutionBehavior.RegularProgrammatic)
				{
					ImeAutoInternal.NativeMethods.IA_COMPCLAUSE clause = this.composition.compData.GetClause(clauseIndex);
					// The native attribute codes run 1 to 7.
					switch (clause.attr)
					{
						case 1:
							status = ClauseStatus.Input;
							break;
						case 2:
							status = ClauseStatus.TargetConverted;
							break;
						case 3:
							status = ClauseStatus.Converted;
							break;
						case 4:
							status = ClauseStatus.TargetNotConverted;
							break;
						case 5:
							status = ClauseStatus.InputError;
							break;
						case 6:
							status = ClauseStatus.FixedConverted;
							break;
						case 7:
							status = ClauseStatus.Other;
							break;
					}
                    return status;
				}
				else if (composition.inputMethod.behavior == ExecutionBehavior.DirectDrive)
				{
					ImeSharedInterface.InterfaceService.ISI_COMPCLAUSE clause = composition.compDataForISI.GetClause(clauseIndex);
					// The shared-interface codes are numbered differently: 0 to 5, with -1 meaning
					// Other. Code 2 therefore means Converted here but TargetConverted in the
					// native branch.
					switch (clause.attr)
					{
						case ImeSharedInterface.InterfaceService.ISI_ATTR_INPUT:
							status = ClauseStatus.Input;
							break;
						case ImeSharedInterface.InterfaceService.ISI_ATTR_TARGET_CONVERTED:
							status = ClauseStatus.TargetConverted;
							break;
						case ImeSharedInterface.InterfaceService.ISI_ATTR_CONVERTED:
							status = ClauseStatus.Converted;
							break;
						case ImeSharedInterface.InterfaceService.ISI_ATTR_TARGET_NOTCONVERTED:
							status = ClauseStatus.TargetNotConverted;
							break;
						case ImeSharedInterface.InterfaceService.ISI_ATTR_INPUT_ERROR:
							status = ClauseStatus.InputError;
							break;
						case ImeSharedInterface.InterfaceService.ISI_ATTR_FIXEDCONVERTED:
							status = ClauseStatus.FixedConverted;
							break;
						case ImeSharedInterface.InterfaceService.ISI_ATTR_NONE:
							status = ClauseStatus.Other;
							break;
					}
					return status;
				}
				return status;
			}
            // Assignments are accepted and ignored; Status always reflects the input method.
            set
            {
            }
        }
		/// <summary>
		/// The bounding rectangle of the clause.
		/// </summary>
		public Rectangle BoundingRectangle
        {
            get
            {
                this.composition.LoadCompositionData();
                // Native data only; under DirectDrive it is loaded here, as for the composition.
                if (this.composition.inputMethod.behavior == ExecutionBehavior.DirectDrive)
                    NativeMethods.IaGetCompositionStatus(this.composition.inputMethod.Hwnd, out this.composition.compData);
                ImeAutoInternal.NativeMethods.IA_COMPCLAUSE clause =
                    this.composition.compData.GetClause(this.clauseIndex);

                return new Rectangle(clause.rcTextExt.left,
                    clause.rcTextExt.top,
                    clause.rcTextExt.Width,
                    clause.rcTextExt.Height);
            }
        }
		/// <summary>
		/// The text range of the clause.
		/// </summary>
		public InputTextRange TextRange
        {
            get
            {
                // It is not available.
				return null;
            }
        }
		/// <summary>
		/// The start point of the clause.
		/// </summary>
		public int StartCP
        {
            get
            {
                // The start is the sum of the native character counts of all earlier clauses. With
                // clause lengths 2 and 3, clause 2 starts at 5 and clause 0 starts at 0.
                int pos = 0;
                this.composition.LoadCompositionData();
                // Counted and summed from the data the Behavior loaded, and throws when the index
                // is out of range.
                bool direct = this.composition.inputMethod.behavior == ExecutionBehavior.DirectDrive;
                int count = direct ? this.composition.compDataForISI.cClauses : this.composition.compData.cClauses;
                if (0 <= this.clauseIndex && this.clauseIndex < count)
                {
                    for (int i = 0; i < this.clauseIndex; i++)
                    {
                        pos += direct ? this.composition.compDataForISI.GetClause(i).cchText : this.composition.compData.GetClause(i).cchText;
                    }
                }
                else
                {
                    throw new ApplicationException(
                        String.Format(System.Globalization.CultureInfo.InvariantCulture,
                        "Invalid composition clause index [{0}] - current composition has {1} clauses.",
                        this.clauseIndex,
                        count)
                        );
                }
                return pos;
            }
        }
		/// <summary>
		/// The end point of the clause.
		/// </summary>
		public int EndCP
        {
            get
            {
                // Uses the clause's own text length, so EndCP - StartCP equals Text.Length. It
                // throws whenever StartCP throws.
                return this.StartCP + this.Text.Length;
            }
        }

		/// <summary>
		/// The composition object which contains current clause.
		/// </summary>
		private Composition composition;
		/// <summary>
		/// The index of current clause.
		/// </summary>
		private int clauseIndex;
	}

	/// <summary>
	/// Summary description for CompositionCaret.
	/// </summary>
	public class CompositionCaret
	{
		/// <summary>
		/// internally used constructor.
		/// </summary>
		/// <param name="composition">
		/// The composition object to construct current object.
		/// </param>
		internal CompositionCaret(Composition composition)
		{
			this.composition = composition;
		}

		/// <summary>
		/// The location of the caret in the char units.
		/// </summary>
		public int CharIndex
		{
			get
			{
				// The cache is dropped on every read, so the caret position is always fetched
				// fresh, even when other data is cached. This also makes later reads of other
				// properties use the new data.
				composition.Invalidate();
				composition.LoadCompositionData();
				if (composition.inputMethod.behavior == ExecutionBehavior.RegularProgrammatic)
					return composition.compData.ichCaretCharIndex;
				else if (composition.inputMethod.behavior == ExecutionBehavior.DirectDrive)
					return composition.compDataForISI.ichCaretCharIndex;
				// An unset Behavior reports the caret at 0.
				return 0;
			}
		}

		/// <summary>
		/// local composition object.
		/// </summary>
		private Composition composition;
	}
}
