/*
 * Validates request parameters and passes them to a new PaymentBroker, which creates payments or
 * looks up payment and transaction details; the broker's status object is returned with 200. Two
 * styles of endpoint coexist. Query-string actions take a dataset, a calling systemID and a
 * test/prod flag from the caller. Path-segment actions accept only company LA or CC, require an
 * ApiKey header that must equal a vault secret, and fix the system ID and IsTest=false. Each
 * action stops at its first failed check with 400.
 */
using CCBrokerCollection.Payment;
using CCBrokerCollection.Payment.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Linq;
using VaultConnector;

namespace CCBrokerWebApi.Controllers
{
  /// <summary>
  /// Routes resolve under api/CCPaymentBroker. With [ApiController], a non-numeric amount fails
  /// model binding and gets a 400 before the action body runs.
  /// </summary>
  [Route("api/[controller]")]
  [ApiController]
  public class CCPaymentBrokerController : ControllerBase
  {
    [HttpGet("CreatePayment", Name = "CreatePayment")]
    public IActionResult CreatePayment(string paymentServiceProvider, string dataset, double amount, string terminal, string currency, string systemID, string testprod, string ERPordernumber)
    {
      if (string.IsNullOrEmpty(paymentServiceProvider))
      {
        return BadRequest("Please provide a psp in url parameter: paymentServiceProvider");
      }
      if (string.IsNullOrEmpty(dataset))
      {
        return BadRequest("Please provide a dataset in url parameter: dataset");
      }
      // An omitted amount binds to 0 and is rejected here. Negative values such as -5 pass this
      // check and reach the broker.
      if (amount == 0)
      {
        return BadRequest("Please provide a capture amount in url parameter: amount");
      }
      if (string.IsNullOrEmpty(terminal))
      {
        return BadRequest("Please provide a terminal in url parameter: terminal");
      }

      if (string.IsNullOrEmpty(currency))
      {
        return BadRequest("Please provide a currency in url parameter: currency");
      }
      if (string.IsNullOrEmpty(systemID))
      {
        return BadRequest("Please provide a calling systemID in url parameter: systemID");
      }
      if (string.IsNullOrEmpty(testprod))
      {
        return BadRequest("Please provide a calling systemID in url parameter: testprod");
      }

      // The comparison ignores case: "test" or "TEST" selects test mode, and any other value, such
      // as "prod", selects production.
      bool IsTest = false;
      if (testprod.ToLower() == "test")
      {
        IsTest = true;
      }
      // ERPordernumber is not validated, so when it is omitted it reaches the broker as null.
      PaymentBroker pb = new PaymentBroker();
      PaymentBrokerStatus p = pb.CreatePayment(paymentServiceProvider, dataset, amount, terminal, currency, systemID, IsTest, ERPordernumber);
      return Ok(p);



    }


    /// <summary>
    /// The action is reached at CreatePaymentLink/..., not at its action name, and every path
    /// segment must be supplied for the route to match.
    /// </summary>
    [HttpGet("CreatePaymentLink/{provider}/{company}/{terminal}/{orderno}/{amount}/{currency}", Name = "CreatePaymentTest")]
    public IActionResult CreatePaymentTest([FromHeader(Name = "ApiKey")] string ApiKey, string provider, string company, string terminal, string orderno, double amount, string currency)
    {
      if (string.IsNullOrEmpty(provider))
      {
        return BadRequest("Please provide a psp in url parameter: provider");
      }

      // ToUpper lets "la" pass, but the company is forwarded to the broker as typed, not
      // uppercased.
      if (string.IsNullOrWhiteSpace(company) || !(new[] { "LA", "CC" }.Contains(company.ToUpper())))
        return BadRequest("Please provide a valid company in url parameter: company");

      if (amount == 0)
      {
        return BadRequest("Please provide a capture amount in url parameter: amount");
      }

      if (string.IsNullOrEmpty(currency))
      {
        return BadRequest("Please provide a currency in url parameter: currency");
      }

      if (string.IsNullOrEmpty(terminal))
      {
        return BadRequest("Please provide a terminal in url parameter: terminal");
      }

      if (string.IsNullOrEmpty(orderno))
      {
        return BadRequest("Please provide an order number in url parameter: orderno");
      }

      // The key is checked only after the parameter checks, so a malformed request gets 400 even
      // without a key. The secret is read through SecretsConnector on every call and compared with
      // exact, case-sensitive equality.
      if (string.IsNullOrEmpty(ApiKey) || ApiKey != SecretsConnector.GetSecret("ccbroker/apikey"))
      {
        return Unauthorized("No valid authentication provided.");
      }
      bool IsTest = false;
      PaymentBroker pb = new PaymentBroker();
      // The system ID is fixed to "BC" and IsTest is false, so this route always runs in
      // production mode. The company fills the broker's dataset argument.
      PaymentBrokerStatus p = pb.CreatePayment(provider, company, amount, terminal, currency, "BC", IsTest, orderno);
      return Ok(p);
    }

    [HttpGet("GetPaymentInfo/{provider}/{company}/{Orderno}", Name = "GetPaymentInfoTest")]
    public IActionResult GetPaymentInfoTest([FromHeader(Name = "ApiKey")] string ApiKey, string provider, string company, string Orderno)
    {
      if (string.IsNullOrEmpty(provider))
      {
        return BadRequest("Please provide a psp in url parameter: paymentServiceProvider");
      }

      if (string.IsNullOrEmpty(Orderno))
      {
        return BadRequest("Please provide an order number in url parameter: ERPordernumber");
      }

      if (string.IsNullOrWhiteSpace(company) || !(new[] { "LA", "CC" }.Contains(company.ToUpper())))
        return BadRequest("Please provide a valid company in url parameter: company");



      if (string.IsNullOrEmpty(ApiKey) || ApiKey != SecretsConnector.GetSecret("ccbroker/apikey"))
      {
        return Unauthorized("No valid authentication provided.");
      }
      bool IsTest = false;
      PaymentBroker pb = new PaymentBroker();
      // This matches the query-string GetPaymentInfo call, except that the system ID is the
      // lower-case "bc" and test mode is always off.
      PaymentBrokerStatus p = pb.GetPaymentInfo(provider, company, "bc", IsTest, Orderno);
      return Ok(p);
    }

    [HttpGet("GetTransactionInfo/{provider}/{company}/{transactionId}", Name = "GetTransactionInfoTest")]
    public IActionResult GetTransactionInfoTest([FromHeader(Name = "ApiKey")] string ApiKey, string provider, string company, string transactionId)
    {
      if (string.IsNullOrEmpty(provider))
      {
        return BadRequest("Please provide a psp in url parameter: paymentServiceProvider");
      }

      if (string.IsNullOrEmpty(transactionId))
      {
        return BadRequest("Please provide a transactionId in url parameter: transactionId");
      }

      if (string.IsNullOrWhiteSpace(company) || !(new[] { "LA", "CC" }.Contains(company.ToUpper())))
        return BadRequest("Please provide a valid company in url parameter: company");



      if (string.IsNullOrEmpty(ApiKey) || ApiKey != SecretsConnector.GetSecret("ccbroker/apikey"))
      {
        return Unauthorized("No valid authentication provided.");
      }
      bool IsTest = false;
      PaymentBroker pb = new PaymentBroker();
      // This route carries no order number, so the literal "Unknown" is passed as the broker's
      // order-number argument.
      PaymentBrokerStatus p = pb.GetTransactionInfo(provider, company, transactionId, "BC", IsTest, "Unknown");
      return Ok(p);
    }


    /// <summary>
    /// Unlike CreatePayment, testprod is optional here and ERPordernumber is never checked.
    /// </summary>
    [HttpGet("GetTransactionInfo", Name = "GetTransactionInfo")]
    public IActionResult GetTransactionInfo(string paymentServiceProvider, string dataset, string transactionId, string systemID, string testprod, string ERPordernumber)
    {
      if (string.IsNullOrEmpty(paymentServiceProvider))
      {
        return BadRequest("Please provide a psp in url parameter: paymentServiceProvider");
      }
      if (string.IsNullOrEmpty(dataset))
      {
        return BadRequest("Please provide a dataset in url parameter: dataset");
      }

      if (string.IsNullOrEmpty(transactionId))
      {
        return BadRequest("Please provide a transactionId in url parameter: transactionId");
      }

      if (string.IsNullOrEmpty(systemID))
      {
        return BadRequest("Please provide a calling systemID in url parameter: systemID");
      }



      bool IsTest = false;
      // The null-conditional makes an omitted testprod compare as null, so the request defaults to
      // production.
      if (testprod?.ToLower() == "test")
      {
        IsTest = true;
      }
      PaymentBroker pb = new PaymentBroker();
      PaymentBrokerStatus p = pb.GetTransactionInfo(paymentServiceProvider, dataset, transactionId, systemID, IsTest, ERPordernumber);
      return Ok(p);
    }


    [HttpGet("GetPaymentInfo", Name = "GetPaymentInfo")]
    public IActionResult GetPaymentInfo(string paymentServiceProvider, string dataset, string systemID, string testprod, string ERPordernumber)
    {
      if (string.IsNullOrEmpty(paymentServiceProvider))
      {
        return BadRequest("Please provide a psp in url parameter: paymentServiceProvider");
      }
      if (string.IsNullOrEmpty(dataset))
      {
        return BadRequest("Please provide a dataset in url parameter: dataset");
      }

      // This lookup is keyed by order number, so it is required here, whereas GetTransactionInfo
      // keys on transactionId.
      if (string.IsNullOrEmpty(ERPordernumber))
      {
        return BadRequest("Please provide an order number in url parameter: ERPordernumber");
      }

      if (string.IsNullOrEmpty(systemID))
      {
        return BadRequest("Please provide a calling systemID in url parameter: systemID");
      }



      bool IsTest = false;
      if (testprod?.ToLower() == "test")
      {
        IsTest = true;
      }
      PaymentBroker pb = new PaymentBroker();
      // The broker result is returned with 200 whatever status it carries.
      PaymentBrokerStatus p = pb.GetPaymentInfo(paymentServiceProvider, dataset, systemID, IsTest, ERPordernumber);
      return Ok(p);
    }
  }
}
