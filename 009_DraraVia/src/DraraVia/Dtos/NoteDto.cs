/*
 * Carries a single note text as a request or response body.
 */
namespace DraraVia.Dto
{
    public class NoteDto
    {
        public string Note { get; set; }
    }
}
