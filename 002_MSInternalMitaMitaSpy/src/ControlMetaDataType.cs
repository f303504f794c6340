#pragma warning disable 1591

namespace MS.Internal.Mita.MitaSpy {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ControlMetaData", Namespace="", IsNullable=false)]
    public partial class ControlMetaDataType {
        private AutomationImplData automationImplField;
        
        private bool automationImplFieldSpecified;
        
        private IdentifierData identifierField;
        
        private PageIdentifierData pageIdentifierField;
        
        private bool isDynamicField;
        
        private bool hasKeyboardFocusField;
        
        private bool isContentElementField;
        
        private bool isControlElementField;
        
        private bool isEnabledField;
        
        private bool isKeyboardFocusableField;
        
        private bool isPasswordField;
        
        private string itemTypeField;
        
        private string labeledByField;
        
        private string localizedControlTypeField;
        
        private string[] supportedPatternsField;
        
        private bool canMaximizeField;
        
        private bool canMinimizeField;
        
        private bool canMoveField;
        
        private bool canResizeField;
        
        private bool canRotateField;
        
        private bool isSelectionRequiredField;
        
        private bool canSelectMultipleField;
        
        private ControlMetaDataType[] childControlsField;
        
        private string accessKeyField;
        
        private bool componentField;
        
        private string idField;
        
        public ControlMetaDataType() {
            this.isDynamicField = false;
            this.hasKeyboardFocusField = false;
            this.isContentElementField = true;
            this.isControlElementField = true;
            this.isEnabledField = true;
            this.isKeyboardFocusableField = true;
            this.isPasswordField = false;
            this.canMaximizeField = true;
            this.canMinimizeField = true;
            this.canMoveField = true;
            this.canResizeField = true;
            this.canRotateField = true;
            this.isSelectionRequiredField = false;
            this.canSelectMultipleField = false;
            this.componentField = false;
        }
        
        /// <remarks/>
        public AutomationImplData AutomationImpl {
            get {
                return this.automationImplField;
            }
            set {
                this.automationImplField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AutomationImplSpecified {
            get {
                return this.automationImplFieldSpecified;
            }
            set {
                this.automationImplFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public IdentifierData Identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        /// <remarks/>
        public PageIdentifierData PageIdentifier {
            get {
                return this.pageIdentifierField;
            }
            set {
                this.pageIdentifierField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IsDynamic {
            get {
                return this.isDynamicField;
            }
            set {
                this.isDynamicField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool HasKeyboardFocus {
            get {
                return this.hasKeyboardFocusField;
            }
            set {
                this.hasKeyboardFocusField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsContentElement {
            get {
                return this.isContentElementField;
            }
            set {
                this.isContentElementField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsControlElement {
            get {
                return this.isControlElementField;
            }
            set {
                this.isControlElementField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsEnabled {
            get {
                return this.isEnabledField;
            }
            set {
                this.isEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool IsKeyboardFocusable {
            get {
                return this.isKeyboardFocusableField;
            }
            set {
                this.isKeyboardFocusableField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IsPassword {
            get {
                return this.isPasswordField;
            }
            set {
                this.isPasswordField = value;
            }
        }
        
        /// <remarks/>
        public string ItemType {
            get {
                return this.itemTypeField;
            }
            set {
                this.itemTypeField = value;
            }
        }
        
        /// <remarks/>
        public string LabeledBy {
            get {
                return this.labeledByField;
            }
            set {
                this.labeledByField = value;
            }
        }
        
        /// <remarks/>
        public string LocalizedControlType {
            get {
                return this.localizedControlTypeField;
            }
            set {
                this.localizedControlTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SupportedPatterns")]
        public string[] SupportedPatterns {
            get {
                return this.supportedPatternsField;
            }
            set {
                this.supportedPatternsField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanMaximize {
            get {
                return this.canMaximizeField;
            }
            set {
                this.canMaximizeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanMinimize {
            get {
                return this.canMinimizeField;
            }
            set {
                this.canMinimizeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanMove {
            get {
                return this.canMoveField;
            }
            set {
                this.canMoveField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanResize {
            get {
                return this.canResizeField;
            }
            set {
                this.canResizeField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool CanRotate {
            get {
                return this.canRotateField;
            }
            set {
                this.canRotateField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool IsSelectionRequired {
            get {
                return this.isSelectionRequiredField;
            }
            set {
                this.isSelectionRequiredField = value;
            }
        }
        
        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool CanSelectMultiple {
            get {
                return this.canSelectMultipleField;
            }
            set {
                this.canSelectMultipleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ControlMetaData", IsNullable=false)]
        public ControlMetaDataType[] ChildControls {
            get {
                return this.childControlsField;
            }
            set {
                this.childControlsField = value;
            }
        }
        
        /// <remarks/>
        public string AccessKey {
            get {
                return this.accessKeyField;
            }
            set {
                this.accessKeyField = value;
            }
        }
        
        /// <remarks/>
        public bool Component {
            get {
                return this.componentField;
            }
            set {
                this.componentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
