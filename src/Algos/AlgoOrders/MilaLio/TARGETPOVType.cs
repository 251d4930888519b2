using System.Xml.Serialization;

namespace CALRIRIX.Business.Algos.AlgoOrders.MilaLio
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class TARGETPOVType
    {
        private OrderStartCriteria orderStartCriteriaField;

        private OrderEndCriteria orderEndCriteriaField;

        private CompletionPriceType completionPriceField;

        private MaxPctVolumeType maxPctVolumeField;

        private string nameField;

        /// <remarks/>
        public TARGETPOVType()
        {
            this.nameField = "TARGETPOV";
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OrderStartCriteria OrderStartCriteria
        {
            get
            {
                return this.orderStartCriteriaField;
            }
            set
            {
                this.orderStartCriteriaField = value;
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public OrderEndCriteria OrderEndCriteria
        {
            get
            {
                return this.orderEndCriteriaField;
            }
            set
            {
                this.orderEndCriteriaField = value;
            }
        }

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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

        /// <remarks/>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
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

        /// <remarks/>
        [XmlAttribute()]
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }
    }
}
