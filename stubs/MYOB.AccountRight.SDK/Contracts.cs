// Small working replacement of the accounting SDK's records (MYOB.AccountRight.SDK.Contracts), as the
// API sends them in JSON.
using System;

namespace MYOB.AccountRight.SDK.Contracts
{
  public class OAuthTokens
  {
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public int ExpiresIn { get; set; }
  }

  public class CompanyFile
  {
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string ProductVersion { get; set; }
    public Uri Uri { get; set; }
  }

  public class PagedCollection<T>
  {
    /// <summary>
    /// The real PagedCollection also carries Count and NextPageLink; with only Items here, a
    /// response gives no sign of further pages.
    /// </summary>
    public T[] Items { get; set; }
  }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2.Contact
{
  public class Identifier
  {
    public string Value { get; set; }
  }

  public class Address
  {
    public string Street { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostCode { get; set; }
    public string Country { get; set; }
    public string Phone1 { get; set; }
    public string Phone2 { get; set; }
    public string Phone3 { get; set; }
    public string Fax { get; set; }
    public string Email { get; set; }
    public string Website { get; set; }
    public string ContactName { get; set; }
  }

  public class Contact
  {
    public Guid UID { get; set; }
    public string DisplayID { get; set; }
    public string Type { get; set; }
    public bool IsIndividual { get; set; }
    public bool IsActive { get; set; }
    public string CompanyName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Identifier[] Identifiers { get; set; }
    public Address[] Addresses { get; set; }
  }

  public class SellingDetails
  {
    public string ABN { get; set; }
  }

  public class BuyingDetails
  {
    public string ABN { get; set; }
  }

  public class Customer : Contact
  {
    public SellingDetails SellingDetails { get; set; }
  }

  public class Supplier : Contact
  {
    public BuyingDetails BuyingDetails { get; set; }
  }

  public class Employee : Contact { }

  public class Personal : Contact { }
}

namespace MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger
{
  public class Job
  {
    public Guid UID { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public bool? IsActive { get; set; }
    public decimal? PercentComplete { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? FinishDate { get; set; }
  }
}
