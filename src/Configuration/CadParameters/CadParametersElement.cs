/*
 * Maps the CAD parameters configuration element: three required collections of code and
 * description pairs, for closing dispositions, event return reasons and out-of-service codes.
 * CodeElementCollection builds its entries as CodeElement and keys them by code. Its typed
 * enumerator lets callers loop over CodeElement directly.
 */
using System.Collections.Generic;
using System.Configuration;

namespace SelvaRia.PublicSafety.MobileResponder.Configuration.CadParameters
{
    /// <summary>
    /// The CAD's code lists that devices pick from.
    /// </summary>
    public class CadParametersElement : ConfigurationElement
    {
        [ConfigurationProperty("closeEventDispositionCodes", IsRequired = true)]
        public CodeElementCollection CloseEventDispositionCodes => (CodeElementCollection)this["closeEventDispositionCodes"];

        [ConfigurationProperty("returnEventReasons", IsRequired = true)]
        public CodeElementCollection ReturnEventReasons => (CodeElementCollection)this["returnEventReasons"];

        [ConfigurationProperty("outOfServiceCodes", IsRequired = true)]
        public CodeElementCollection OutOfServiceCodes => (CodeElementCollection)this["outOfServiceCodes"];
    }

    public class CodeElement : ConfigurationElement
    {
        [ConfigurationProperty("code", IsRequired = true, IsKey = true)]
        public string Code => (string)this["code"];

        [ConfigurationProperty("description", IsRequired = true)]
        public string Description => (string)this["description"];
    }

    public class CodeElementCollection : ConfigurationElementCollection, IEnumerable<CodeElement>
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new CodeElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The code is the key that identifies an entry within its collection.
            return ((CodeElement)element).Code;
        }

        /// <summary>
        /// Hides the untyped base enumerator and casts each element as it goes. This also makes the
        /// collection satisfy IEnumerable&lt;CodeElement&gt; for foreach and LINQ.
        /// </summary>
        public new IEnumerator<CodeElement> GetEnumerator()
        {
            var elements = base.GetEnumerator();
            while (elements.MoveNext())
            {
                yield return (CodeElement)elements.Current;
            }
        }
    }
}
