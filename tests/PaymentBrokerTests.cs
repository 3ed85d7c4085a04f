using CCBrokerCollection.Payment.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace CCBrokerWebApi.Tests
{
  // The PSP stand-in on a loopback port with key "key", and the API, whose vault points demo/LA/prod and demo/CC/test at it with that key
  // and demo/CC/prod at it with a wrong one; the API's own key for the route form is "api-key".
  public class Services : IDisposable
  {
    public readonly WebApplicationFactory<Psp.Program> Provider = new WebApplicationFactory<Psp.Program>().WithWebHostBuilder(builder => builder.UseSetting("ApiKey", "key"));
    public readonly WebApplicationFactory<Program> Api = new WebApplicationFactory<Program>();
    public readonly HttpClient Client;

    public Services()
    {
      // Port 0 lets the system pick a free port, and once StartServer has run,
      // ClientOptions.BaseAddress holds the real address written below.
      Provider.UseKestrel(0);
      Provider.StartServer();
      // Names follow the stub's mapping, so psp/demo/LA/prod/url is read as
      // VAULT_PSP_DEMO_LA_PROD_URL. CC_PROD gets a key the PSP rejects, so its calls get 401 from
      // the PSP itself.
      foreach ((string account, string key) in new[] { ("LA_PROD", "key"), ("CC_TEST", "key"), ("CC_PROD", "wrong") })
      {
        Environment.SetEnvironmentVariable($"VAULT_PSP_DEMO_{account}_URL", Provider.ClientOptions.BaseAddress.ToString());
        Environment.SetEnvironmentVariable($"VAULT_PSP_DEMO_{account}_APIKEY", key);
      }
      Environment.SetEnvironmentVariable("VAULT_CCBROKER_APIKEY", "api-key");
      Client = Api.CreateClient();
    }

    public void Dispose()
    {
      Api.Dispose();
      Provider.Dispose();
    }
  }

  /// <summary>
  /// xUnit builds one Services for this class, so the servers and stored payments are shared, and
  /// each test that creates a payment uses its own order number.
  /// </summary>
  public class PaymentBrokerTests : IClassFixture<Services>
  {
    private const string Broker = "/api/CCPaymentBroker/";
    private readonly Services services;

    public PaymentBrokerTests(Services services)
    {
      this.services = services;
    }

    private Task<HttpResponseMessage> Send(string path, string apiKey)
    {
      var request = new HttpRequestMessage(HttpMethod.Get, Broker + path);
      if (apiKey != null)
      {
        request.Headers.Add("ApiKey", apiKey);
      }
      return services.Client.SendAsync(request);
    }

    private async Task<PaymentBrokerStatus> Get(string path, string apiKey = null)
    {
      // A non-2xx answer throws here, so a status with Success false is only readable when the API
      // still answers 2xx.
      HttpResponseMessage response = (await Send(path, apiKey)).EnsureSuccessStatusCode();
      return await response.Content.ReadFromJsonAsync<PaymentBrokerStatus>();
    }

    [Fact]
    public async Task SwaggerListsAllSixEndpoints()
    {
      string json = await services.Client.GetStringAsync("/swagger/v1/swagger.json");
      IEnumerable<string> paths = JsonDocument.Parse(json).RootElement.GetProperty("paths").EnumerateObject().Select(path => path.Name);
      Assert.Equal(6, paths.Count(path => path.StartsWith(Broker)));
    }

    /// <summary>
    /// Creates a payment, finds it by order number and pays it via its link, then checks that both
    /// lookups return it paid with the created amount. byId ends where the id is appended.
    /// </summary>
    private async Task CreatePayThenFind(string create, string byOrder, string byId, string apiKey)
    {
      PaymentBrokerStatus created = await Get(create, apiKey);
      Assert.Equal((true, "created"), (created.Success, created.Status));
      Assert.Equal(created.TransactionId, (await Get(byOrder, apiKey)).TransactionId);
      (await new HttpClient().GetAsync(created.PaymentLink)).EnsureSuccessStatusCode();
      foreach (string path in new[] { byOrder, byId + created.TransactionId })
      {
        PaymentBrokerStatus found = await Get(path, apiKey);
        Assert.Equal((created.TransactionId, created.Amount, "paid"), (found.TransactionId, found.Amount, found.Status));
      }
    }

    [Fact]
    public Task QueryEndpointsCreateAPaymentAndFindItPaid()
    {
      // The query form needs no key, and testprod=prod with dataset LA selects the LA_PROD
      // account.
      return CreatePayThenFind("CreatePayment?paymentServiceProvider=demo&dataset=LA&amount=12.5&terminal=T1&currency=EUR&systemID=BC&testprod=prod&ERPordernumber=Q1",
        "GetPaymentInfo?paymentServiceProvider=demo&dataset=LA&systemID=BC&ERPordernumber=Q1",
        "GetTransactionInfo?paymentServiceProvider=demo&dataset=LA&systemID=BC&transactionId=", null);
    }

    [Fact]
    public Task RouteEndpointsCreateAPaymentAndFindItPaid()
    {
      return CreatePayThenFind("CreatePaymentLink/demo/LA/T1/R1/9.95/EUR", "GetPaymentInfo/demo/LA/R1", "GetTransactionInfo/demo/LA/", "api-key");
    }

    /// <summary>
    /// Statuses the API must answer itself: 400 for a missing systemID, amount 0 or unknown dataset
    /// XX, and 401 for a route call with no key or a wrong one.
    /// </summary>
    [Theory]
    [InlineData("CreatePayment?paymentServiceProvider=demo&dataset=LA&amount=1&terminal=T1&currency=EUR&testprod=prod", null, 400)]
    [InlineData("CreatePayment?paymentServiceProvider=demo&dataset=LA&amount=0&terminal=T1&currency=EUR&systemID=BC&testprod=prod", null, 400)]
    [InlineData("CreatePaymentLink/demo/XX/T1/R2/9.95/EUR", "any", 400)]
    [InlineData("GetTransactionInfo/demo/LA/abc", null, 401)]
    [InlineData("GetPaymentInfo/demo/LA/R1", "wrong", 401)]
    public async Task InvalidRequestsAreRefused(string path, string apiKey, int status)
    {
      Assert.Equal(status, (int)(await Send(path, apiKey)).StatusCode);
    }

    /// <summary>
    /// These reach PaymentBroker and come back 2xx: provider nosuch has no URL, so the message
    /// names it; order unknown makes the PSP answer 404; CC prod sends the wrong key, giving 401.
    /// </summary>
    [Theory]
    [InlineData("GetPaymentInfo?paymentServiceProvider=nosuch&dataset=LA&systemID=BC&ERPordernumber=Q1", "nosuch")]
    [InlineData("GetPaymentInfo?paymentServiceProvider=demo&dataset=LA&systemID=BC&ERPordernumber=unknown", "404")]
    [InlineData("CreatePayment?paymentServiceProvider=demo&dataset=CC&amount=5&terminal=T1&currency=EUR&systemID=BC&testprod=prod&ERPordernumber=P1", "401")]
    public async Task PspFailuresGiveNoSuccess(string path, string message)
    {
      PaymentBrokerStatus status = await Get(path);
      Assert.False(status.Success);
      Assert.Contains(message, status.Message);
    }

    [Fact]
    public async Task TestprodTestUsesTheTestAccount()
    {
      // CC's prod account fails above, so success here shows that testprod=test picks the CC_TEST
      // account.
      Assert.True((await Get("CreatePayment?paymentServiceProvider=demo&dataset=CC&amount=5&terminal=T1&currency=EUR&systemID=BC&testprod=test&ERPordernumber=P2")).Success);
    }
  }
}
