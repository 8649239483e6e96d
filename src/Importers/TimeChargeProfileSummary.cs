/*
 * Holds the result of a time-charge data check as values fixed when the object is created: row
 * counts, duplicate-code counts, counts of missing references and empty groups, and text ranges
 * for codes, times, prices and cash-need values.
 */
namespace XmlTool.Importers;

public sealed class TimeChargeProfileSummary
{
    public int ChargeItemCount { get; init; }
    public int BitCodeCount { get; init; }
    public int CashCodeCount { get; init; }
    public int CashNeedInfoCount { get; init; }
    public int DuplicateChargeItemCodeCount { get; init; }
    public int DuplicateBitCodeCount { get; init; }
    public int DuplicateCashCodeCount { get; init; }
    public int MissingBitCodeReferenceCount { get; init; }
    public int MissingCashCodeReferenceCount { get; init; }
    public int EmptyCashCodeGroupCount { get; init; }
    /// <summary>
    /// Each range defaults to an empty string, so a range left unset reads as "" instead of null.
    /// </summary>
    public string ChargeItemCodeRange { get; init; } = string.Empty;
    public string BitCodeRange { get; init; } = string.Empty;
    public string CashCodeRange { get; init; } = string.Empty;
    public string KeepTimeRange { get; init; } = string.Empty;
    public string ChargeTimeRange { get; init; } = string.Empty;
    public string KeepPriceRange { get; init; } = string.Empty;
    public string CashNeedTimeIndexRange { get; init; } = string.Empty;
    public string CashNeedCountRange { get; init; } = string.Empty;
}
