/*
 * Which time a picker sets: a single time, or a range's start or end.
 */
namespace TorreVia.Common.Constants
{
    public enum ETimePickerType
    {
        OneTime,
        StartTime,
        EndTime
    }
}
