using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

[Serializable]
[GeneratedCode("xsd", "4.0.30319.33440")]
[XmlType(AnonymousType = true, Namespace = "http://bratevik.co.uk/schemas/account/1.0")]
public enum PositionRollInstructionsRollType
{
	R,
	C
}
