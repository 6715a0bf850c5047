/*
 * Pairs a numeric id with the token of a shared project.
 */
using System.ComponentModel.DataAnnotations;

namespace DraraVia.Models
{
    public class ProjectSharedWithMe
    {
        public int ProjectSharedWithMeId { get; set; }

        public string SharedProjectToken { get; set; }
    }
}
