using IxneNia.Models.Api;
using IxneNia.Models.Salary;

namespace IxneNia.Services;

public partial class ApiClient
{
    /// <summary>Доходность проектов (смет) компании.</summary>
    public async Task<List<ProjectProfitabilityReport>?> GetProjectProfitabilityAsync(Guid companyId)
        => await GetListAsync<ProjectProfitabilityReport>(AddCompanyId("reports/project-profitability/", companyId));

    /// <summary>Отчёт собственника по проектам.</summary>
    public Task<OwnerProjectReport?> GetOwnerProjectReportAsync(Guid companyId, Guid? clientId = null, Guid? constructionObjectId = null, Guid? estimateId = null, bool activeClientsOnly = true, bool activeEstimatesOnly = false)
        => GetAsync<OwnerProjectReport>(AddQuery(AddCompanyId("reports/owner-projects/", companyId),
            ("client_id", clientId), ("construction_object_id", constructionObjectId), ("estimate_id", estimateId),
            ("active_clients_only", activeClientsOnly), ("active_estimates_only", activeEstimatesOnly)));

    /// <summary>Отчёт о прибылях и убытках за период.</summary>
    public Task<PnlReport?> GetPnlReportAsync(Guid companyId, DateTime? dateFrom = null, DateTime? dateTo = null)
        => GetAsync<PnlReport>(AddQuery(AddCompanyId("reports/pnl/", companyId), ("date_from", dateFrom), ("date_to", dateTo)));

    /// <summary>Отчёт собственника по зарплате.</summary>
    public Task<OwnerSalaryReport?> GetOwnerSalaryReportAsync(Guid companyId)
        => GetAsync<OwnerSalaryReport>(AddCompanyId("reports/owner-salary/", companyId));

    /// <summary>Отчёт собственника по позициям сметы.</summary>
    public Task<OwnerEstimateItemsReport?> GetOwnerEstimateItemsReportAsync(Guid companyId, Guid estimateId)
        => GetAsync<OwnerEstimateItemsReport>(AddQuery(AddCompanyId("reports/owner-estimate-items/", companyId), ("estimate_id", estimateId)));
}
