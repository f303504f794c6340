#pragma warning disable 1591

namespace MS.Internal.Mita.MitaSpy {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class PageIdentifierData {
        private int timeOutField;
        
        private bool timeOutFieldSpecified;
        
        private int numberOfTryField;
        
        private bool numberOfTryFieldSpecified;
        
        private string childControlIdField;
        
        /// <remarks/>
        public int TimeOut {
            get {
                return this.timeOutField;
            }
            set {
                this.timeOutField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TimeOutSpecified {
            get {
                return this.timeOutFieldSpecified;
            }
            set {
                this.timeOutFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int NumberOfTry {
            get {
                return this.numberOfTryField;
            }
            set {
                this.numberOfTryField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberOfTrySpecified {
            get {
                return this.numberOfTryFieldSpecified;
            }
            set {
                this.numberOfTryFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string ChildControlId {
            get {
                return this.childControlIdField;
            }
            set {
                this.childControlIdField = value;
            }
        }
    }
}
