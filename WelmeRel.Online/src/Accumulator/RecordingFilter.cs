/*
 * Decides whether a new accumulator value should be recorded. The abstract base holds the
 * accumulator to check against, and the interval filter records a value only once it has moved at
 * least a fixed step from the accumulator's latest recorded value.
 */
namespace WelmeRel.Online.Accumulator
{
    using System;

    public abstract class RecordingFilter
    {
        private Accumulator m_acc;

        /// <summary>
        /// Returns <c>true</c> if the value should be recorded, <c>false</c> otherwise
        /// </summary>
        /// <param name="value"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public abstract bool CheckAddData(double value, DateTime time);

        public RecordingFilter(Accumulator acc)
        {
            this.m_acc = acc;
        }

        protected Accumulator Accumulator
        {
            get
            {
                return m_acc;
            }
        }
    }

    public class IntervalFilter : RecordingFilter
    {
        private double m_dblInterval = 0;

        public IntervalFilter(Accumulator acc, double dblInterval)
            : base(acc)
        {
            m_dblInterval = dblInterval;
        }

        public override bool CheckAddData(double value, DateTime time)
        {
            double diff = value - this.Accumulator.LatestRecorderValue;
            // A drop counts like a rise here: with latest 10, interval 5 and value 4, the
            // difference -6 becomes 6 and the value is recorded; otherwise it is not.
            if (this.Accumulator.SupportsNegativeInterval)
            {
                diff = Math.Abs(diff);
            }

            return (diff >= m_dblInterval);
        }
    }
}
