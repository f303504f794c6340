#pragma warning disable 1591

namespace MS.Internal.Mita.MitaSpy {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("Application", Namespace="", IsNullable=false)]
    public partial class ApplicationMetaDataType {
        private string nameField;
        
        private AutomationImplData defaultAutomationImplField;
        
        private string parametersField;
        
        private string processNameField;
        
        private ControlMetaDataType[] childControlsField;
        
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
        public AutomationImplData DefaultAutomationImpl {
            get {
                return this.defaultAutomationImplField;
            }
            set {
                this.defaultAutomationImplField = value;
            }
        }
        
        /// <remarks/>
        public string Parameters {
            get {
                return this.parametersField;
            }
            set {
                this.parametersField = value;
            }
        }
        
        /// <remarks/>
        public string ProcessName {
            get {
                return this.processNameField;
            }
            set {
                this.processNameField = value;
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
    }
}
