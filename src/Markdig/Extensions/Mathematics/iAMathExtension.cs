namespace Markdig.Extensions.Mathematics
{
    /// <summary>
    /// Markdig's math ($...$ inline, $$...$$ blocks) rendered with the "math" class that the
    /// preview's KaTeX step (Template.updateMath) typesets.
    /// </summary>
    public class iAMathExtension : MathExtension
    {
    }
}
