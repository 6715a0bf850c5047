/*
 * Serves projects that other users have shared with this installation. The share tokens are kept
 * in PgCompareContext.ProjectsSharedWithMe, and project details, comparisons, differences and
 * scripts are fetched by token through ISharedProjectsService. Listing and adding shares need an
 * active licence. The comparison and script routes pass the token straight to the service and
 * check neither the licence nor the stored tokens.
 */
using Microsoft.AspNetCore.Mvc;
using DraraVia.Models;
using DraraVia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace DraraVia.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SharedProjectsController : Controller
    {        
        private PgCompareContext PgCompareContext { get; }
        private ISharedProjectsService SharedProjectsService { get; }
        public ILicenceService LicenceService { get; }

        public SharedProjectsController(PgCompareContext pgCompareContext, ISharedProjectsService sharedProjectsService, ILicenceService licenceService)
        {            
            PgCompareContext = pgCompareContext;
            SharedProjectsService = sharedProjectsService;
            LicenceService = licenceService;
        }
        
        [HttpGet]
        public IActionResult Get()
        {
            // Without an active licence the client still gets a JSON array, just an empty one,
            // rather than an error status.
            if (!LicenceService.GetLicenceInfo().LicenceActive)
                return Json(new List<SharedProject>());

            // Only the tokens are read from the local store; every other detail of the listed
            // projects comes from the service.
            var sharedProjectTokens = PgCompareContext.ProjectsSharedWithMe.Select(p => p.SharedProjectToken).ToList();

            return Json(SharedProjectsService.GetProjects(sharedProjectTokens));
        }

        [HttpGet("{projectToken}/comparisons")]
        public IActionResult GetComparisons(string projectToken)
        {
            return Json(SharedProjectsService.GetComparisons(projectToken));
        }

        [HttpGet("{projectToken}/comparisons/{comparisonId}/differences/{differenceId}/change")]
        public IActionResult GetComparisonDifferenceChangeScript(string projectToken, int comparisonId, int differenceId)
        {
            return Json(SharedProjectsService.GetComparisonDifferenceChangeScript(projectToken, comparisonId, differenceId));
        }

        [HttpGet("{projectToken}/comparisons/{comparisonId}/differences")]
        public IActionResult GetComparisonDifferences(string projectToken, int comparisonId)
        {
            return Json(SharedProjectsService.GetComparisonDifferences(projectToken, comparisonId));
        }

        /// <summary>
        /// Shares its name with the next action; the two differ by route, this one taking two ids
        /// before /create and the other one id.
        /// </summary>
        [HttpGet("{projectToken}/comparisons/{comparisonId}/differences/{xOid}/{yOid}/create")]
        public IActionResult GetComparisonDifferenceCreateScript(string projectToken, int comparisonId, uint? xOid, uint? yOid)
        {
            return Json(SharedProjectsService.GetComparisonDifferenceCreateScript(projectToken, comparisonId, xOid, yOid));
        }

        [HttpGet("{projectToken}/comparisons/{comparisonId}/differences/{differenceId}/create")]
        public IActionResult GetComparisonDifferenceCreateScript(string projectToken, int comparisonId, int differenceId)
        {
            return Json(SharedProjectsService.GetComparisonDifferenceCreateScript(projectToken, comparisonId, differenceId));
        }

        [HttpPost]
        public IActionResult Post([FromBody] ProjectSharedWithMe projectSharedWithMe)
        {
            if (!LicenceService.GetLicenceInfo().LicenceActive)
                return BadRequest();

            SharedProject project = null;
            // The project is fetched before the token is stored, so a failing lookup propagates
            // out of this action and nothing is added to the store.
            try
            {
                project = SharedProjectsService.GetProject(projectSharedWithMe.SharedProjectToken);
            }
            catch (Exception e)
            {
                throw e;
            }
           
            
            PgCompareContext.ProjectsSharedWithMe.Add(projectSharedWithMe);
            PgCompareContext.SaveChanges();

            // Returns the fetched project rather than the stored share record, so the client can
            // show it without a second request.
            return Json(project);
        }
        
        [HttpDelete("{projectToken}")]
        public void Delete(string projectToken)
        {
            // First throws when no stored share has this token, so deleting an unknown token fails
            // instead of doing nothing; if several rows share the token, only the first is
            // removed.
            var projectSharedWithMe = PgCompareContext.ProjectsSharedWithMe.First(p => p.SharedProjectToken == projectToken);
            PgCompareContext.ProjectsSharedWithMe.Remove(projectSharedWithMe);
            PgCompareContext.SaveChanges();            
        }
        
    }
}
