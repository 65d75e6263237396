/*
 * Supplies criteria patcher events from the middle-tier security options, reading them through
 * IOptions each time Events is accessed rather than storing them at construction.
 */
using DevExpress.ExpressApp.ApplicationBuilder;
using DevExpress.ExpressApp.Internal;
using Microsoft.Extensions.Options;

namespace DevExpress.ExpressApp.Win;

class CriteriaOperatorPatcherEventProvider : CriteriaOperatorPatcherEventProviderBase {
    readonly IOptions<MiddleTierSecurityOptions> options;
    public CriteriaOperatorPatcherEventProvider(IOptions<MiddleTierSecurityOptions> options) {
        this.options = options;
    }
    protected override ICriteriaOperatorPatcherEvents? Events => options.Value.Events;
}
