/*
 * Named DNS choice holding a primary and a secondary server string.
 */
namespace CalmeRel.Libraries.Models
{
    public class DnsOption
    {
        public string Name { get; set; }

        public string Primary { get; set; }

        public string Secondary { get; set; }
    }
}
