namespace talnelor
{
    /// <summary>
    /// A folding's place and whether it is folded, as saved by MdEditor.GetFoldings and matched
    /// by RestoreFoldings.
    /// </summary>
    public class FoldingState
    {
        public int Offset { get; set; }
        public int Length { get; set; }
        public bool IsFolded { get; set; }

        public FoldingState(int offset, int length, bool folded)
        {
            Offset = offset;
            Length = length;
            IsFolded = folded;
        }
    }
}
