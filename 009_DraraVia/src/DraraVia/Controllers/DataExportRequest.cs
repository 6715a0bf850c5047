namespace DraraVia.Controllers
{
    /// <summary>
    /// Request to write a data comparison's rows to a file ("json" or "csv").
    /// </summary>
    public class DataExportRequest
    {
        public string Filename { get; set; }

        public string Format { get; set; }
    }
}
