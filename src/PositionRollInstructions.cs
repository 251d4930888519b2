using System.Xml.Serialization;


/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://tradehost.example/schemas/account/1.0")]
[System.Xml.Serialization.XmlRootAttribute(Namespace="http://tradehost.example/schemas/account/1.0", IsNullable=false)]
public class PositionRollInstructions {
    
    private string accountIdField;
    
    private string dealIdField;
    
    private PositionRollInstructionsRollType rollTypeField;
    
    private string toMaturityField;
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string accountId {
        get {
            return this.accountIdField;
        }
        set {
            this.accountIdField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string dealId {
        get {
            return this.dealIdField;
        }
        set {
            this.dealIdField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public PositionRollInstructionsRollType rollType {
        get {
            return this.rollTypeField;
        }
        set {
            this.rollTypeField = value;
        }
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, DataType="integer")]
    public string toMaturity {
        get {
            return this.toMaturityField;
        }
        set {
            this.toMaturityField = value;
        }
    }
}
