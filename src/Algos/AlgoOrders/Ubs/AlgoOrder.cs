namespace CALRIRIX.Business.Algos.AlgoOrders.Ubs
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [Serializable()]
    [GeneratedCode("xsd", "4.8.3928.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    public class AlgoOrder
    {
        private object itemField;

        [XmlElement("SWOOP", typeof(SwoopType), Form = XmlSchemaForm.Unqualified, Order = 0)]
        [XmlElement("TAP", typeof(TAPType), Form = XmlSchemaForm.Unqualified, Order = 0)]
        [XmlElement("TWAP", typeof(TWAPType), Form = XmlSchemaForm.Unqualified, Order = 0)]
        [XmlElement("VWAP", typeof(VWAPType), Form = XmlSchemaForm.Unqualified, Order = 0)]
        [XmlElement("VolumeInline", typeof(VolumeInlineType), Form = XmlSchemaForm.Unqualified, Order = 0)]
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
