namespace WelmeRel.ZalmeNex {
    /// <summary>
    /// Short binary position report that starts with 'X' (32 bytes); after the marker it has the
    /// layout of the '$' report up to the status word.
    /// </summary>
    public class ZalmeNexBinaryReportX : ZalmeNexBinaryReportS {
        public ZalmeNexBinaryReportX(byte[] arrData)
            : base(arrData) {
        }
    }
}
