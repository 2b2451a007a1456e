/*
 * Day ranges for grouping by age, from Current up to Over90Days.
 */
namespace MiriBex.Application.DTOs.Reports;

public enum AgingBucket
{
    Current,
    Days1To30,
    Days31To60,
    Days61To90,
    Over90Days,
}
