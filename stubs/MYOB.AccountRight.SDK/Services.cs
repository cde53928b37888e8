// Small working replacement of the accounting SDK's services (MYOB.AccountRight.SDK.Services): each
// reads a page of one route of a company file; OAuthService is a plain stand-in for the sign-in service.
using System;
using MYOB.AccountRight.SDK.Contracts;
using MYOB.AccountRight.SDK.Contracts.Version2.Contact;
using MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger;

namespace MYOB.AccountRight.SDK.Services
{
  /// <summary>Plain stand-in for the sign-in service: no network, fresh tokens for any code.</summary>
  public class OAuthService
  {
    public OAuthService(IApiConfiguration configuration, object second = null) { }

    public OAuthTokens GetTokens(string code)
    {
      return new OAuthTokens { AccessToken = Guid.NewGuid().ToString("N"), RefreshToken = Guid.NewGuid().ToString("N"), ExpiresIn = 1200 };
    }
  }

  public class CompanyFileService
  {
    private readonly IApiConfiguration _configuration;
    private readonly IOAuthKeyService _keyService;

    /// <summary>
    /// The second argument, a web request factory in the real SDK, is ignored here and in every
    /// service constructor below.
    /// </summary>
    public CompanyFileService(IApiConfiguration configuration, object second = null, IOAuthKeyService keyService = null)
    {
      _configuration = configuration;
      _keyService = keyService;
    }

    public CompanyFile[] GetRange()
    {
      return ApiClient.Get<CompanyFile[]>(_configuration.ApiBaseUrl, _configuration, _keyService, null);
    }
  }

  public abstract class RangeService<T>
  {
    private readonly IApiConfiguration _configuration;
    private readonly IOAuthKeyService _keyService;
    private readonly string _route;

    protected RangeService(IApiConfiguration configuration, IOAuthKeyService keyService, string route)
    {
      _configuration = configuration;
      _keyService = keyService;
      _route = route;
    }

    public PagedCollection<T> GetRange(CompanyFile companyFile, string query, CompanyFileCredentials credentials)
    {
      return ApiClient.Get<PagedCollection<T>>($"{companyFile.Uri}/{_route}?{query}", _configuration, _keyService, credentials);
    }
  }
}

namespace MYOB.AccountRight.SDK.Services.Contact
{
  public class CustomerService : RangeService<Customer>
  {
    public CustomerService(IApiConfiguration configuration, object second = null, IOAuthKeyService keyService = null)
      : base(configuration, keyService, "Contact/Customer") { }
  }

  public class EmployeeService : RangeService<Employee>
  {
    public EmployeeService(IApiConfiguration configuration, object second = null, IOAuthKeyService keyService = null)
      : base(configuration, keyService, "Contact/Employee") { }
  }

  public class SupplierService : RangeService<Supplier>
  {
    public SupplierService(IApiConfiguration configuration, object second = null, IOAuthKeyService keyService = null)
      : base(configuration, keyService, "Contact/Supplier") { }
  }

  public class PersonalService : RangeService<Personal>
  {
    public PersonalService(IApiConfiguration configuration, object second = null, IOAuthKeyService keyService = null)
      : base(configuration, keyService, "Contact/Personal") { }
  }
}

namespace MYOB.AccountRight.SDK.Services.GeneralLedger
{
  public class JobService : RangeService<Job>
  {
    public JobService(IApiConfiguration configuration, object second = null, IOAuthKeyService keyService = null)
      : base(configuration, keyService, "GeneralLedger/Job") { }
  }
}
