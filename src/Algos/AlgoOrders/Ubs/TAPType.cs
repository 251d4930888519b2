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
    public class TAPType
    {
        private MaxPctVolumeType maxPctVolumeField;

        private object itemField;

        private object item1Field;

        private CompletionPriceType completionPriceField;

        private RiskAversionType riskAversionField;

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 0)]
        public MaxPctVolumeType MaxPctVolume
        {
            get
            {
                return this.maxPctVolumeField;
            }
            set
            {
                this.maxPctVolumeField = value;
            }
        }

        [XmlElement("InclMarketOpen", typeof(InclMarketOpenType), Form = XmlSchemaForm.Unqualified, Order = 1)]
        [XmlElement("StartTime", typeof(StartTimeType), Form = XmlSchemaForm.Unqualified, Order = 1)]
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

        [XmlElement("EndTime", typeof(EndTimeType), Form = XmlSchemaForm.Unqualified, Order = 2)]
        [XmlElement("InclMarketClose", typeof(InclMarketCloseType), Form = XmlSchemaForm.Unqualified, Order = 2)]
        public object Item1
        {
            get
            {
                return this.item1Field;
            }
            set
            {
                this.item1Field = value;
            }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 3)]
        public CompletionPriceType CompletionPrice
        {
            get
            {
                return this.completionPriceField;
            }
            set
            {
                this.completionPriceField = value;
            }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified, Order = 4)]
        public RiskAversionType RiskAversion
        {
            get
            {
                return this.riskAversionField;
            }
            set
            {
                this.riskAversionField = value;
            }
        }
    }
}
