namespace WelmeRel.Crash
{
    /// <summary>
    /// One accelerometer sample of a crash record: its number in the record (from 1) and the
    /// acceleration on the three axes.
    /// </summary>
    public class CrashDataItem
    {
        public CrashDataItem(int iIndex, double dX, double dY, double dZ)
        {
            Index = iIndex;
            X = dX;
            Y = dY;
            Z = dZ;
        }

        public int Index { get; private set; }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }
    }
}
