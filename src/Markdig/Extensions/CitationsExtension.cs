namespace Markdig.Extensions
{
    /// <summary>
    /// Citations as Markdig writes them: ""Title"" becomes &lt;cite&gt;Title&lt;/cite&gt;.
    /// </summary>
    public class CitationsExtension : Citations.CitationExtension
    {
    }
}
