/*
 * Carries whether an item is marked as starred.
 */
namespace DraraVia.Dto
{
    public class StarDto
    {
        public bool IsStarred { get; set; }
    }
}
