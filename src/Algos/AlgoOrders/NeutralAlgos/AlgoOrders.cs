namespace CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    [System.Xml.Serialization.XmlRootAttribute("AlgoOrder", Namespace = "http://www.algos.example/l2/algos/neutral", IsNullable = false)]
    public class AlgoOrderType
    {
        private object itemField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("TAP", typeof(TAPType), Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("TWAP", typeof(TWAPType), Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("URGENCY", typeof(UrgencyType), Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("VWAP", typeof(VWAPType), Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("VolumeInLine", typeof(VolumeInLineType), Order = 0)]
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    public class TAPType
    {
        private OrderStartCriteriaType orderStartCriteriaField;

        private OrderEndCriteriaType orderEndCriteriaField;

        private decimal completionPriceField;

        private bool completionPriceFieldSpecified;

        private string maxPctVolumeField;

        private UrgencyLevelType urgencyLevelField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public OrderStartCriteriaType OrderStartCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public OrderEndCriteriaType OrderEndCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public decimal CompletionPrice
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompletionPriceSpecified
        {
            get
            {
                return this.completionPriceFieldSpecified;
            }
            set
            {
                this.completionPriceFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 3)]
        public string MaxPctVolume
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 4)]
        public UrgencyLevelType UrgencyLevel
        {
            get
            {
                return this.urgencyLevelField;
            }
            set
            {
                this.urgencyLevelField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    public class OrderStartCriteriaType
    {
        private object itemField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("InclMarketOpen", typeof(bool), Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("StartTime", typeof(System.DateTime), Order = 0)]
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    public class UrgencyType
    {
        private BreachUrgencyValueType urgencyLevelField;

        private string percentBreachField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public BreachUrgencyValueType UrgencyLevel
        {
            get
            {
                return this.urgencyLevelField;
            }
            set
            {
                this.urgencyLevelField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "nonNegativeInteger", Order = 1)]
        public string PercentBreach
        {
            get
            {
                return this.percentBreachField;
            }
            set
            {
                this.percentBreachField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    public class VolumeInLineType
    {
        private OrderStartCriteriaType orderStartCriteriaField;

        private OrderEndCriteriaType orderEndCriteriaField;

        private decimal completionPriceField;

        private bool completionPriceFieldSpecified;

        private string targetPctVolumeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public OrderStartCriteriaType OrderStartCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public OrderEndCriteriaType OrderEndCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public decimal CompletionPrice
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompletionPriceSpecified
        {
            get
            {
                return this.completionPriceFieldSpecified;
            }
            set
            {
                this.completionPriceFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 3)]
        public string TargetPctVolume
        {
            get
            {
                return this.targetPctVolumeField;
            }
            set
            {
                this.targetPctVolumeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    public class OrderEndCriteriaType
    {
        private object itemField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("EndTime", typeof(System.DateTime), Order = 0)]
        [System.Xml.Serialization.XmlElementAttribute("InclMarketClose", typeof(bool), Order = 0)]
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

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    public class TWAPType
    {
        private OrderStartCriteriaType orderStartCriteriaField;

        private OrderEndCriteriaType orderEndCriteriaField;

        private decimal completionPriceField;

        private bool completionPriceFieldSpecified;

        private string maxPctVolumeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public OrderStartCriteriaType OrderStartCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public OrderEndCriteriaType OrderEndCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public decimal CompletionPrice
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompletionPriceSpecified
        {
            get
            {
                return this.completionPriceFieldSpecified;
            }
            set
            {
                this.completionPriceFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 3)]
        public string MaxPctVolume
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
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.algos.example/l2/algos/neutral")]
    public class VWAPType
    {
        private OrderStartCriteriaType orderStartCriteriaField;

        private OrderEndCriteriaType orderEndCriteriaField;

        private decimal completionPriceField;

        private bool completionPriceFieldSpecified;

        private string maxPctVolumeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order = 0)]
        public OrderStartCriteriaType OrderStartCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 1)]
        public OrderEndCriteriaType OrderEndCriteria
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
        [System.Xml.Serialization.XmlElementAttribute(Order = 2)]
        public decimal CompletionPrice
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
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CompletionPriceSpecified
        {
            get
            {
                return this.completionPriceFieldSpecified;
            }
            set
            {
                this.completionPriceFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType = "integer", Order = 3)]
        public string MaxPctVolume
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
    }
}
