/*
 * Checks that TranslateIndex shifts an index by the length change of every mapping that starts
 * before it.
 */
using talnelor;
using Xunit;

public class OffsetsMappingTests
{
    [Fact]
    public void TranslateIndexAddsTheLengthChangeOfEarlierMappings()
    {
        var manager = new OffsetsMappingManager();
        manager.Mappings.Add(new OffsetMapping { Offset = 2, OriginalLength = 1, SubstitutionLength = 4 });
        manager.Mappings.Add(new OffsetMapping { Offset = 10, OriginalLength = 2, SubstitutionLength = 1 });

        Assert.Equal(1, manager.TranslateIndex(1));
        // 5 lies after the first mapping (+3) only, giving 8; 12 lies after both (+3 and -1),
        // giving 14.
        Assert.Equal(8, manager.TranslateIndex(5));
        Assert.Equal(14, manager.TranslateIndex(12));
    }
}
