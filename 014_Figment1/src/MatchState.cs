/// <summary>
/// Match results as bits; HasSymbolAndMatch is 3, which equals HasSymbol | HasMatch with both bits
/// set.
/// </summary>
internal enum MatchState
{
    HasSymbol = 1,
    HasMatch = 2,
    HasSymbolAndMatch = 3,
}
