/*
 * Returns the full path of a scripts folder as JSON, looked up by id through the injected folder
 * service.
 */
using Microsoft.AspNetCore.Mvc;
using DraraVia.Presentation;
using DraraVia.Services;

namespace DraraVia.Controllers
{
    [Route("api/[controller]")]
    public class ScriptsFolderController : Controller
    {
        public const string GET_SCRIPTS_FOLDER_ROUTE = "GetScriptsFolder";
        public ScriptsFolderController(IScriptsFolderService scriptsFolderService)
        {
            ScriptsFolderService = scriptsFolderService;
        }
        private IScriptsFolderService ScriptsFolderService { get; }
        
        /// <summary>
        /// The route name lets other code build links to this action. Only the folder's full path
        /// is sent, wrapped in ScriptsFolderResult with status 200.
        /// </summary>
        [HttpGet("{id}", Name = GET_SCRIPTS_FOLDER_ROUTE)]
        public IActionResult Get(int id)
        {
            var path = ScriptsFolderService.GetScriptsFolder(id);
            var scriptsFolderResult = new ScriptsFolderResult(path.FullName);

            var result = Json(scriptsFolderResult);
            result.StatusCode = 200;
            return result;
        }
    }
}
