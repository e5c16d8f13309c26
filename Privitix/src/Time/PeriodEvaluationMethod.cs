/*
 * Evaluation method: Inside (0) or Outside (1).
 */
namespace Privitix.Time
{
    public enum PeriodEvaluationMethod
    {
        Inside = 0,
        Outside = 1
    }
}
