/*
 * Id and name of a user group category, nested in Account.
 */
namespace CalmeRel.Models.API;

public class GroupCategory
{
    public int Id { get; set; }

    public string Name { get; set; }
}
