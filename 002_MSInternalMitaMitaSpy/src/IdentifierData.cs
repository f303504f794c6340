#pragma warning disable 1591

namespace MS.Internal.Mita.MitaSpy {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class IdentifierData {
        private string automationIdField;
        
        private string classNameField;
        
        private string controlIdField;
        
        private string formsIdField;
        
        private string captionIdField;
        
        private bool isPasswordField;
        
        private bool isPasswordFieldSpecified;
        
        private string nameField;
        
        private string accessKeyField;
        
        private ControlTypeData controlTypeField;
        
        /// <remarks/>
        public string AutomationId {
            get {
                return this.automationIdField;
            }
            set {
                this.automationIdField = value;
            }
        }
        
        /// <remarks/>
        public string ClassName {
            get {
                return this.classNameField;
            }
            set {
                this.classNameField = value;
            }
        }
        
        /// <remarks/>
        public string ControlId {
            get {
                return this.controlIdField;
            }
            set {
                this.controlIdField = value;
            }
        }
        
        /// <remarks/>
        public string FormsId {
            get {
                return this.formsIdField;
            }
            set {
                this.formsIdField = value;
            }
        }
        
        /// <remarks/>
        public string CaptionId {
            get {
                return this.captionIdField;
            }
            set {
                this.captionIdField = value;
            }
        }
        
        /// <remarks/>
        public bool IsPassword {
            get {
                return this.isPasswordField;
            }
            set {
                this.isPasswordField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsPasswordSpecified {
            get {
                return this.isPasswordFieldSpecified;
            }
            set {
                this.isPasswordFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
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
        public ControlTypeData ControlType {
            get {
                return this.controlTypeField;
            }
            set {
                this.controlTypeField = value;
            }
        }
    }
}
