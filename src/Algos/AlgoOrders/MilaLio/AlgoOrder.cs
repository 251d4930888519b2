using System.Xml.Serialization;

namespace CALRIRIX.Business.Algos.AlgoOrders.MilaLio
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class AlgoOrder
    {
        private object itemField;

        /// <remarks/>
        [XmlElement("TARGETPOV", typeof(TARGETPOVType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlElement("TWAP", typeof(TWAPType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlElement("VWAP", typeof(VWAPType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
    }
}
