/*
 * Country record with its English and Persian names and its three-letter ISO region code.
 */
namespace CalmeRel.Models.API;

public class Country
{
    public long Id { get; set; }

    public string EnglishName { get; set; }

    public string PersianName { get; set; }

    public string ThreeLetterISORegionName { get; set; }
}
