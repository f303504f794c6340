using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
	/// <summary>
	/// Represents a node in an instance of MitaTreeView.
	/// </summary>
	[System.Serializable]
	public class MitaTreeNode : TreeNode
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="uiObject">UIObject instance.</param>
		public MitaTreeNode(UIObject uiObject)
			: this(uiObject, UICondition.False)
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="uiObject">UIObject instance.</param>
		/// <param name="indicationCondition">UICondition instance.</param>
		public MitaTreeNode(UIObject uiObject, UICondition indicationCondition)
		{
			// Every node starts Dirty and green, and is treated as new and existing until the
			// owning tree says otherwise.
			this.nodeState = MitaTreeNodeState.Dirty;

			this.uiObject = uiObject;
			this.uiParentInDirect = null;
			this.indicationCondition = indicationCondition;

			this.ForeColor = System.Drawing.Color.Green;
			this.ToolTipText = string.Empty;
			this.isExist = true;
			this.isNew = true;
			this.friendlyName = string.Empty;
			this.isForked = false;
			this.isRoot = false;
			this.objInfo = null;

			// A null UIObject stands for an element that no longer exists, so the node gets empty
			// text, the not-exist color and the "not found" tooltip instead of a name.
			if (this.uiObject != null)
			{
				objInfo = new UIObjXMLInfo(uiObject);

				// Reading properties of a live element can throw once the element is gone; any
				// failure leaves the text as an error string while earlier colors stay as set.
				try
				{
					FriendlyName = GenerateDefaultFriendlyName();
					Text = this.FriendlyName;

					// The default condition is UICondition.False, so nodes built with the
					// one-argument constructor never get the indication background.
					if (this.uiObject.Matches(this.indicationCondition))
					{
						this.BackColor = MitaSpy.Settings.Instance.IndicationColor;
					}
					// An empty or null AutomationId overrides the green default color, so such
					// elements stand out in the tree.
					if (string.IsNullOrEmpty(this.uiObject.AutomationId))
					{
						// Highlight the tree node if the node has no AutomationId
						ForeColor = MitaSpyConstants.NoAutomationIdErrorColor;
						ToolTipText = SR.Get("NoAutomationIdSpecifiedErrorText");
					}
				}
				catch
				{
					Text = SR.Get("ErrorRetrievingProperty");
				}
			}
			else
			{
				Text = string.Empty;
				ForeColor = MitaSpyConstants.UIObjectNotExistColor;
				ToolTipText = SR.Get("UIObjectNotFoundErrorText");			
			}
			// A missing element gets the disabled state image and an existing one the unchecked one;
			// this is decided by the null check alone, not by whether property reads succeeded.
			StateImageIndex = this.uiObject == null
				? (int)MitaTreeView.StateImageIndex.DisabledState
				: (int)MitaTreeView.StateImageIndex.UncheckedState;
		}

		/// <summary>
		/// Dynamically generate the friendlyName of the UI Object node in UITree.
		/// </summary>
		/// <returns>The friendlyName.</returns>
		/// <remarks>
		/// Currently, we resolve the FriendlyName in the following rules.
		/// ControlType + ClassName + AutomationID; if there is no any valid information 
		/// can be used to generate the friendlyName, using Name + ClassName instead.
		/// </remarks>
		private string GenerateDefaultFriendlyName()
		{
			// Parts are joined with '_', for example "ControlType.Button", "Win.Btn" and "ok btn"
			// give "ControlTypeButton_WinBtn_okbtn". With no AutomationId the result keeps a
			// trailing '_'.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if (!string.IsNullOrEmpty(uiObject.ControlType.ProgrammaticName))
			{
				sb.Append(ParseControlType(uiObject.ControlType.ProgrammaticName));
				sb.Append('_');
			}
			if (!string.IsNullOrEmpty(uiObject.ClassName))
			{
				sb.Append(ParseClassName(uiObject.ClassName));
				sb.Append('_');
			}
			if (!string.IsNullOrEmpty(uiObject.AutomationId))
			{
				sb.Append(ParseAutomationID(uiObject.AutomationId));
			}

			// If nothing was found by the previous rules, so we try using the Name + ClassName. 
			if (sb.Length == 0)
			{
				// Reached only when control type, class name and AutomationId are all empty, so
				// ClassName here is also empty and the result reads "'Name' - ".
				return string.Format(CultureInfo.InstalledUICulture,
							"'{0}' - {1}", //Formats as: 'Name' - ClassName
							uiObject.Name, uiObject.ClassName);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Parse the UI Control Type.
		/// </summary>
		/// <param name="controlTypeProgrammaticName">The UI Object proram name of control type.</param>
		/// <returns>The parsered FriendlyName.</returns>
		/// <remarks>Remove the '.'s</remarks>
		private string ParseControlType(string controlTypeProgrammaticName)
		{
			// Splitting on '.' and concatenating removes every dot, for example
			// "ControlType.Button" becomes "ControlTypeButton".
			string[] typeParts = controlTypeProgrammaticName.Split('.');
			return string.Concat(typeParts);
		}

		/// <summary>
		/// Parse the UI Object ClassName.
		/// </summary>
		/// <param name="classname">The UI Object ClassName property value.</param>
		/// <returns>The parsered FriendlyName.</returns>
		/// <remarks>Remove the '.'s</remarks>
		private string ParseClassName(string classname)
		{
			string[] nameparts = classname.Split('.');
			return string.Concat(nameparts);
		}

		/// <summary>
		/// Remove the unused characters in the Automation ID.
		/// </summary>
		/// <param name="automationID">The UI Object AutomationID.</param>
		/// <returns>The parsered FriendlyName.</returns>
		/// <remarks>Remove '.' and ' '.</remarks>
		private string ParseAutomationID(string automationID)
		{
			// Spaces are removed as well as dots, for example "main.ok button" becomes
			// "mainokbutton".
			string[] nameparts = automationID.Split(new char[] { '.', ' ' });
			return string.Concat(nameparts);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="info">The SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		protected MitaTreeNode(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			// These calls run while deserializing, on fields that are still unset, so they write
			// into the incoming info rather than restoring the fields.
			info.AddValue("nodeState", this.nodeState);
			info.AddValue("indicationCondition", this.indicationCondition); 
			info.AddValue("uiObject", this.uiObject);
		}

		/// <summary>
		/// Finds the child node whose UIObject equals the given one.
		/// </summary>
		/// <param name="uiObject">The object will be used to check the identity of the node matched</param>
		/// <returns>The node matches, or null if none matches.</returns>
		public MitaTreeNode FindInTree(UIObject uiObject)
		{
			Validate.ArgumentNotNull(uiObject, "uiObject");

			//Expand this node first, so its children can be seen.
			ThreadStart expander = delegate
			{
				this.Expand();
			};
			this.TreeView.Invoke(expander);

			// Only direct children are searched, not deeper levels, and the first child whose
			// UIObject equals the argument wins.
			foreach (MitaTreeNode node in this.Nodes)
			{
				if (uiObject.Equals(node.UIObject))
				{
					return node;
				}
			}

			return null;
		}


		/// <summary>
		/// Gets the state of the tree node.
		/// </summary>
		/// <value>The state of the tree node.</value>
		public MitaTreeNodeState NodeState {
			get { return this.nodeState; }
			set { this.nodeState = value; }
		}

		/// <summary>
		/// Gets or sets the indication condition of the node.
		/// </summary>
		/// <value>The indication condition.</value>
		public UICondition IndicationCondition
		{
			get { return this.indicationCondition; }
			set
			{
				// Null is rejected; to mean "never indicate", use UICondition.False as the
				// constructor does.
				Validate.ArgumentNotNull(value, "value");
				this.indicationCondition = value;
			}
		}

		/// <summary>
		/// Gets or sets the friendlyName of this tree node.
		/// </summary>
		/// <value>The tree node's friendlyName</value>
		public string FriendlyName
		{
			get { return this.friendlyName; }
			set
			{
				Validate.ArgumentNotNull(value, "value");
				this.friendlyName = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the UIObject indicated by this tree 
		/// node is a isRoot node or not.
		/// </summary>
		/// <value>True, if the UIObject indicated by this tree node is a root node; 
		/// false, otherwise.</value>
		public bool IsRoot
		{
			get { return this.isRoot; }
			set { this.isRoot = value; }
		}

		/// <summary>
		/// Gets or sets whether the node is a forked one or not.
		/// </summary>
		/// <value>True if the node is forked; false otherwise.</value>
		public bool Forked
		{
			get { return this.isForked; }
			set { this.isForked = value; }
		}

		/// <summary>
		/// Gets or sets whether the UIObject indicated by this tree node exists.
		/// </summary>
		/// <remarks>This property indicates whether the UIObject indicated by
		/// this tree node is disposed or not.</remarks>
		/// <value>True if the UIObject exists; false otherwise.</value>
		public bool IsExist
		{
			get { return this.isExist; }
			set { this.isExist = value; }
		}

		/// <summary>
		/// Gets or sets whether the UIObject indicated by this tree node is a new one or not.
		/// </summary>
		/// <value>True if the UIObject is a new one; false otherwise.</value>
		public bool IsNew
		{
			get { return this.isNew; }
			set { this.isNew = value; }
		}

		/// <summary>
		/// Gets the UIObject instance indicated by this tree node.
		/// </summary>
		/// <value>The underlying object of this tree node.</value>
		public UIObject UIObject
		{
			get { return this.uiObject; }
		}

		/// <summary>
		/// Gets or sets the UIObject instance of the Parent's tree node.
		/// </summary>
		/// <value>The uiParentInDirect object of this tree node</value>
		public UIObject UIParentInDirect
		{
			get { return this.uiParentInDirect; }
			set { this.uiParentInDirect = value; }
		}

		/// <summary>
		/// Gets or sets the UIObject information of this tree node.
		/// </summary>
		/// <value>The UIObject information object of this tree node.</value>
		public UIObjXMLInfo UIObjInfo
		{
			get { return this.objInfo; }
			set { this.objInfo = value; }
		}

		/// <summary>
		/// Gets or sets the Layer of this tree node.
		/// </summary>
		/// <value>The Layer value of this tree node.</value>
		public int Layer
		{
			get { return this.layer; }
			set { this.layer = value; }
		}


		/// <summary>The state of the tree node.</summary>
		private MitaTreeNodeState nodeState;

		/// <summary>Condition to decide whether a tree node should be indicated.</summary>
		private UICondition indicationCondition;

		/// <summary>The underlying UIObject instance.</summary>
		private UIObject uiObject;

		/// <summary>The underlying UIObject instance's uiParentInDirect.</summary>
		private UIObject uiParentInDirect;

		/// <summary>the friendlyName of this tree node.</summary>
		private string friendlyName;

		/// <summary>Indicates whether the corresponding UIObject exists.</summary>
		private bool isExist;

		/// <summary>Indicates whether the corresponding UIObject is a new one.</summary>
		private bool isNew;

		/// <summary>Indicates whether the node is a forked one.</summary>
		private bool isForked;

		/// <summary>The Layer value of this tree node</summary>
		private int layer;
  
		/// <summary>Indicates whether the corresponding UIObject is a root.</summary>
		private bool isRoot;

		/// <summary>The object information of the MitaTreeNode object.</summary>
		private UIObjXMLInfo objInfo;		

	}
}
