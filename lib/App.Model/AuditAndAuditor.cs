using System.ComponentModel.DataAnnotations;

namespace Welrodex.App.Model;

/// <summary>An audit with its auditor; an audit without add-ons of its own shows the auditor's.</summary>
public class AuditAndAuditor
{
    private Audit _audit;
    private Auditor _auditor;

    public Audit Audit
    {
        get => _audit;
        set { _audit = value; Link(); }
    }

    [ValidateComplexType]
    public Auditor Auditor
    {
        get => _auditor;
        set { _auditor = value; Link(); }
    }

    private void Link()
    {
        if (_audit != null && _auditor != null && !_audit.AddOns.Any())
            _audit.AddOns = _auditor.AddOns;
    }
}
