using System.Xml.Serialization;

namespace CALRIRIX.Business.Algos.AlgoOrders.MilaLio
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class InclMarketOpenType
    {
        private bool valueField;

        /// <remarks/>
        [XmlText()]
        public bool Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
