using System.Collections;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Welrodex.App.Model;
using Welrodex.Client.Lib.AppState;
using Welrodex.Client.Lib.Generator;
using Welrodex.Client.Lib.Service;
using Welrodex.Lib;
using Welrodex.Client.Lib.Shared;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Pages;

[Authorize]
[Layout(typeof(MainLayout))]
[Route("/edit/{Name}")]
public partial class Edit : ComponentBase
{
    public IList<WorkflowMetadata> _workflowList;
    private string focusElement ;
    private IList<Workflow> related ;
    private IList<string> _errors = new List<string>();
    private Client.Lib.Shared.WorkflowBuilder _builder ;
    private bool _aiOpen;
    private Client.Lib.Shared.HelpRelay _helpRelay = new();
    private string _searchText ;
}
