using System.Xml.Serialization;

namespace CALRIRIX.Business.Algos.AlgoOrders.MilaLio
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class EndTimeType
    {
        private int fixTagField;

        private bool fixTagFieldSpecified;

        private string[] textField;

        /// <remarks/>
        public EndTimeType()
        {
            this.fixTagField = 126;
        }

        /// <remarks/>
        [XmlAttribute()]
        public int fixTag
        {
            get
            {
                return this.fixTagField;
            }
            set
            {
                this.fixTagField = value;
            }
        }

        /// <remarks/>
        [XmlIgnore()]
        public bool fixTagSpecified
        {
            get
            {
                return this.fixTagFieldSpecified;
            }
            set
            {
                this.fixTagFieldSpecified = value;
            }
        }

        /// <remarks/>
        [XmlText()]
        public string[] Text
        {
            get
            {
                return this.textField;
            }
            set
            {
                this.textField = value;
            }
        }
    }
}
