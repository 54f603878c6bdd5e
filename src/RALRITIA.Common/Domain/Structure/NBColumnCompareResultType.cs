/*
 * Grades column comparisons; NBDatabaseManager.CompareTables reports only Alterd results.
 */
namespace RALRITIA.Common.Domain
{
    public enum NBColumnCompareResultType
    {
        Equal,
        MinorDifferences,
        Alterd
    }
}
