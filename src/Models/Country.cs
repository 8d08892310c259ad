/*
 * Pairs a country code with its display name; LocationViewModel searches both.
 */
namespace CalmeRel.Models
{
    public class Country
    {
        public string Code { get; set; }

        public string Name { get; set; }
    }
}
