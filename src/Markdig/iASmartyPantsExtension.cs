namespace Markdig.Extensions.SmartyPants
{
    /// <summary>
    /// SmartyPants with default options, so that the pipeline builder can create it; the quote
    /// entities are set through Options.Mapping (MarkDownConverter.SetQuotesStyle).
    /// </summary>
    public class iASmartyPantsExtension : SmartyPantsExtension
    {
        public iASmartyPantsExtension() : base(new SmartyPantOptions())
        {
        }
    }
}
