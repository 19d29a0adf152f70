/*
 * Base for member definitions; constructing one gives it a new, empty list of attribute
 * definitions.
 */
using System.Collections.Generic;

namespace ZaldeLix.Reflection
{
    internal abstract class ReflectionDefinition
    {
        private List<AttributeDefinition> attributeDefinitions;

        public ReflectionDefinition()
        {
            AttributeDefinitions = new List<AttributeDefinition>();
        }

        List<AttributeDefinition> AttributeDefinitions
        {
            set { attributeDefinitions = value; }
        }
    }
}
