/*
 * Converts a byte count into a scaled size, a unit (KB, MB, GB or TB) and a display string, all
 * fixed once in the constructor. The number of decimals grows with the unit: none for KB, one for
 * MB, two for GB, three for TB.
 */
namespace CalmeRel.Models
{
    /// <summary>
    /// 单位大小
    /// </summary>
    public class DataSize
    {
        /// <summary>
        /// 单位类型
        /// </summary>
        public SizeUnits Unit { get; private set; }

        /// <summary>
        /// 大小
        /// </summary>
        public double Size { get; private set; } = 0.0d;

        /// <summary>
        /// 已经格式化的大小
        /// </summary>
        public string FormattedSize { get; private set; }

        public DataSize(double bytes = 0)
        {
            const double tbRange = 1099511627776;
            const double gbRange = 1073741824;
            const double mbRange = 1048576;
            const double kbRange = 1024;

            // Thresholds are powers of 1024; for example 1610612736 bytes is 1.5 times gbRange,
            // giving Size 1.5, Unit GB and ToString "1.50 GB".
            if (bytes >= tbRange)
            {
                Size = bytes / tbRange;
                Unit = SizeUnits.TB;
                FormattedSize = string.Format("{0:0.000}", Size);
            }
            else if (bytes >= gbRange)
            {
                Size = bytes / gbRange;
                Unit = SizeUnits.GB;
                FormattedSize = string.Format("{0:0.00}", Size);
            }
            else if (bytes >= mbRange)
            {
                Size = bytes / mbRange;
                Unit = SizeUnits.MB;
                FormattedSize = string.Format("{0:0.0}", Size);
            }
            else
            {
                // Anything under 1 MB, including counts below 1024 and negatives, lands here; 500
                // bytes gives a Size of about 0.49, shown as "0 KB".
                Size = bytes / kbRange;
                Unit = SizeUnits.KB;
                FormattedSize = string.Format("{0:0}", Size);
            }
        }

        /// <summary>
        /// Gives the scaled Size in Unit, not the byte count.
        /// </summary>
        /// <param name="d"></param>
        public static implicit operator double(DataSize d) => d.Size;

        /// <summary>
        /// Reads the double as bytes, so converting a DataSize to double and back does not give the
        /// original byte count.
        /// </summary>
        public static explicit operator DataSize(double b) => new DataSize(b);

        public override string ToString() => $"{FormattedSize} {Unit}";
    }
}
