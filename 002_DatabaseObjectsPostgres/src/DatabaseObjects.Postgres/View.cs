/*
 * View model holding the view's query text in two forms, its check option, security barrier flag,
 * privileges and the objects its query references.
 */
using System.Collections.Generic;
using Catalogs;

namespace DatabaseObjects.Postgres
{
  public class View : Relation, IView
  {
    public string Query { get; set; }

    public string RawQuery { get; set; }

    public ViewCheckOption CheckOptionType { get; set; }

    public bool SecurityBarrier { get; set; }

    public List<ObjectAcl> Privileges { get; set; }

    public IList<ViewReferencedObject> ReferencedObjects { get; set; }
  }
}
