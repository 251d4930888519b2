/*
 * Holds ExchangeDefinition values keyed by string, using the default comparer.
 */
using System.Collections.Generic;

namespace CALRIRIX.Business
{
    public class ExchangeDefinitionCollection : Dictionary<string, ExchangeDefinition>
    {
        public ExchangeDefinitionCollection() : base()
        {
        }
    }
}
