/*
 * Holds one boolean flag, IsStarred, and has no behaviour.
 */
namespace DraraVia.Dto
{
    public class StarDataComparisonDto
    {
        public bool IsStarred { get; set; }
    }
}
