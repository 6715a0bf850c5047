namespace DraraVia.Models;

// The body of POST /api/connections/{id}/createScriptsFolder: the directory the scripts are written to.
public class FolderOptions
{
	/// <summary>
	/// Path of the folder that receives the created scripts.
	/// </summary>
	public string Directory { get; set; }
}
