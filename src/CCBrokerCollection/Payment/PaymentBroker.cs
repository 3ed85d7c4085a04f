/*
 * Forwards payment calls to a payment service provider's HTTP API and turns its answer, an HTTP
 * error or a failed call into a PaymentBrokerStatus. The public methods only choose method, path
 * and body. CallPsp finds the account's base URL and key in the secrets store, sends synchronously
 * on one HttpClient shared by all instances, and maps the reply.
 */
using CCBrokerCollection.Payment.Models;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using VaultConnector;

namespace CCBrokerCollection.Payment
{
  public class PaymentBroker
  {
    private static readonly HttpClient client = new HttpClient();

    public PaymentBrokerStatus CreatePayment(string paymentServiceProvider, string dataset, double amount, string terminal, string currency, string systemID, bool IsTest, string ERPordernumber)
    {
      var payment = new { orderNumber = ERPordernumber, amount, currency, terminal, systemID };
      return CallPsp(paymentServiceProvider, dataset, IsTest, HttpMethod.Post, "/payments", JsonContent.Create(payment));
    }

    public PaymentBrokerStatus GetPaymentInfo(string paymentServiceProvider, string dataset, string systemID, bool IsTest, string ERPordernumber)
    {
      // Escaping keeps an order number like A&B from splitting the query, since it goes out as
      // A%26B.
      return CallPsp(paymentServiceProvider, dataset, IsTest, HttpMethod.Get, "/payments?orderNumber=" + Uri.EscapeDataString(ERPordernumber), null);
    }

    public PaymentBrokerStatus GetTransactionInfo(string paymentServiceProvider, string dataset, string transactionId, string systemID, bool IsTest, string ERPordernumber)
    {
      return CallPsp(paymentServiceProvider, dataset, IsTest, HttpMethod.Get, "/payments/" + Uri.EscapeDataString(transactionId), null);
    }

    private static PaymentBrokerStatus CallPsp(string paymentServiceProvider, string dataset, bool IsTest, HttpMethod method, string path, HttpContent content)
    {
      // For demo, LA and IsTest false this gives psp/demo/LA/prod/, so the URL comes from
      // psp/demo/LA/prod/url and the key from psp/demo/LA/prod/apikey.
      string account = $"psp/{paymentServiceProvider}/{dataset}/{(IsTest ? "test" : "prod")}/";
      string url = SecretsConnector.GetSecret(account + "url");
      // No URL means the account isn't configured, and that is answered without calling the
      // provider.
      if (string.IsNullOrEmpty(url))
      {
        return new PaymentBrokerStatus { Success = false, Message = $"No account for payment service provider {paymentServiceProvider} and dataset {dataset}" };
      }
      try
      {
        using var request = new HttpRequestMessage(method, url.TrimEnd('/') + path) { Content = content };
        request.Headers.Add("ApiKey", SecretsConnector.GetSecret(account + "apikey"));
        using HttpResponseMessage response = client.Send(request);
        // The message carries the code as number and name, e.g. 404 NotFound, and the body is not
        // read.
        if (!response.IsSuccessStatusCode)
        {
          return new PaymentBrokerStatus { Success = false, Message = $"{paymentServiceProvider} answered {(int)response.StatusCode} {response.StatusCode}" };
        }
        // Web options match the provider's camelCase JSON case-insensitively, and Success is set
        // below rather than taken from the body.
        PaymentBrokerStatus status = JsonSerializer.Deserialize<PaymentBrokerStatus>(response.Content.ReadAsStream(), JsonSerializerOptions.Web);
        status.Success = true;
        return status;
      }
      catch (Exception e)
      {
        return new PaymentBrokerStatus { Success = false, Message = $"Call to {paymentServiceProvider} failed: {e.Message}" };
      }
    }
  }
}
