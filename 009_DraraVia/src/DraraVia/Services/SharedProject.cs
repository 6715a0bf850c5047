/*
 * Data holder for a shared comparison project: name, the X and Y databases and schemas, share and
 * compare times, a comparison count and a token.
 */
using System;

namespace DraraVia.Services
{
    public class SharedProject
    {
        public string Name { get; set; }
        public string XDatabaseToCompare { get; set; }
        public string YDatabaseToCompare { get; set; }
        public string XSchemaToCompare { get; set; }
        public string YSchemaToCompare { get; set; }
        public DateTime SharedAt { get; set; }
        public DateTime ComparedAt { get; set; }
        public int NumComparisons { get; set; }
        public string ProjectToken { get; set; }
    }
}
