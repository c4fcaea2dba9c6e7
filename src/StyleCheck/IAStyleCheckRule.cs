/*
 * Declares a rule type carrying only a linguistic pattern language and category as settable
 * properties.
 */
using System.Diagnostics.Eventing.Reader;
using System.Runtime.Remoting.Messaging;
using System.Windows.Automation;
using Markdig.Extensions.Tables;
using Markdig.Helpers;

namespace talnelor.StyleCheck
{
    public class IAStyleCheckRule
    {
        public IALinguisticPatternLanguage Language { get; set; }
        public IALinguisticPatternCategory Category { get; set; }
    }
}
