using System.Xml.Serialization;

namespace CALRIRIX.Business.Algos.AlgoOrders.MilaLio
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true)]
    public class OrderStartCriteria
    {
        private object itemField;

        /// <remarks/>
        [XmlElement("InclMarketOpen", typeof(InclMarketOpenType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlElement("StartTime", typeof(StartTimeType), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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
