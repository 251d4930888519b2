using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace CALRIRIX.Business.Algos.AlgoOrders.NeutralAlgos
{
    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.tradingvendor.example/l2/algos/neutral")]
    public enum UrgencyLevelType {
        
        [XmlEnumAttribute("1")]
        Item1,
        
        [XmlEnumAttribute("2")]
        Item2,
        
        [XmlEnumAttribute("3")]
        Item3,
        
        [XmlEnumAttribute("4")]
        Item4,
        
        [XmlEnumAttribute("5")]
        Item5,
    }

    [GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://www.tradingvendor.example/l2/algos/neutral")]
    public enum BreachUrgencyValueType {
        
        HIGH,
        
        MEDIUM,
        
        LOW,
    }
}
