// Small working replacement of the accounting SDK (MYOB.AccountRight.SDK): the configuration, the
// credentials and the HTTP GET with JSON that every service makes.
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using MYOB.AccountRight.SDK.Contracts;
using Newtonsoft.Json;

namespace MYOB.AccountRight.SDK
{
  public interface IApiConfiguration
  {
    string ApiBaseUrl { get; }
    string ClientId { get; }
  }

  public class ApiConfiguration : IApiConfiguration
  {
    public ApiConfiguration(string apiBaseUrl)
    {
      ApiBaseUrl = apiBaseUrl;
    }

    /// <summary>The cloud configuration; ACCOUNTRIGHT_CLOUD_API_URL, when set, replaces the given address.</summary>
    public ApiConfiguration(string clientId, string clientSecret, string redirectUrl, string apiBaseUrl, bool flag)
      : this(Environment.GetEnvironmentVariable("ACCOUNTRIGHT_CLOUD_API_URL") ?? apiBaseUrl)
    {
      // clientSecret, redirectUrl and the flag are dropped here, whereas the real configuration
      // keeps the secret and redirect address.
      ClientId = clientId;
    }

    public string ApiBaseUrl { get; }
    public string ClientId { get; }
  }

  public interface IOAuthKeyService
  {
    OAuthTokens OAuthResponse { get; set; }
  }

  public class CompanyFileCredentials
  {
    public CompanyFileCredentials(string username, string password)
    {
      Username = username;
      Password = password;
    }

    public string Username { get; }
    public string Password { get; }
  }

  internal static class ApiClient
  {
    private static readonly HttpClient Http = new HttpClient();

    /// <summary>GETs the address and reads its JSON; a failed status throws, naming it.</summary>
    internal static T Get<T>(string url, IApiConfiguration configuration, IOAuthKeyService keyService, CompanyFileCredentials credentials)
    {
      // The real SDK also sends an x-myobapi-version header; this stub sends only the credential
      // and OAuth headers.
      var request = new HttpRequestMessage(HttpMethod.Get, url);
      if (credentials != null)
        request.Headers.Add("x-myobapi-cftoken", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credentials.Username}:{credentials.Password}")));
      var tokens = keyService?.OAuthResponse;
      if (tokens != null)
      {
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", tokens.AccessToken);
        request.Headers.Add("x-myobapi-key", configuration.ClientId);
      }

      using (var response = Http.Send(request))
      {
        if (!response.IsSuccessStatusCode)
          throw new HttpRequestException($"GET {url} was refused: {(int)response.StatusCode} {response.StatusCode}");
        using (var reader = new StreamReader(response.Content.ReadAsStream()))
          return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
      }
    }
  }
}
