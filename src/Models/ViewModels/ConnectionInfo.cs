/*
 * Pairs a category label with a numeric value.
 */
namespace CalmeRel.Models.ViewModels
{
    public class ConnectionInfo
    {
        public string Category { get; set; }
        public double Value { get; set; }
    }
}
