using IxneNia.Models.Accounting;

namespace IxneNia.Models.Api;

/// <summary>
/// Company account as the accounts settings list shows it: the same record as Account.
/// </summary>
public class CompanyAccountDto : Account
{
}
