// Stand-in for a payment service provider's API, which can't be reached here: it keeps payments in memory,
// answers /payments for the key in its ApiKey setting, and GET /pay/{id} is the customer paying.
using System.Collections.Concurrent;

namespace Psp
{
  public class Payment
  {
    public string TransactionId { get; set; }
    public string OrderNumber { get; set; }
    public double Amount { get; set; }
    public string Currency { get; set; }
    public string Terminal { get; set; }
    public string SystemID { get; set; }
    public string Status { get; set; }
    public string PaymentLink { get; set; }
  }

  public class Program
  {
    private static void Main(string[] args)
    {
      var app = WebApplication.CreateBuilder(args).Build();
      var store = new ConcurrentDictionary<string, Payment>();

      var payments = app.MapGroup("/payments").AddEndpointFilter((context, next) =>
        context.HttpContext.Request.Headers["ApiKey"] == app.Configuration["ApiKey"] ? next(context) : ValueTask.FromResult<object>(Results.Unauthorized()));
      payments.MapPost("", (Payment payment, HttpRequest request) =>
      {
        payment.TransactionId = Guid.NewGuid().ToString("N");
        payment.Status = "created";
        payment.PaymentLink = $"{request.Scheme}://{request.Host}/pay/{payment.TransactionId}";
        store[payment.TransactionId] = payment;
        return payment;
      });
      payments.MapGet("", (string orderNumber) =>
      {
        Payment payment = store.Values.FirstOrDefault(p => p.OrderNumber == orderNumber);
        return payment == null ? Results.NotFound() : Results.Ok(payment);
      });
      payments.MapGet("{id}", (string id) => store.TryGetValue(id, out Payment payment) ? Results.Ok(payment) : Results.NotFound());

      app.MapGet("/pay/{id}", (string id) =>
      {
        if (!store.TryGetValue(id, out Payment payment))
        {
          return Results.NotFound();
        }
        payment.Status = "paid";
        return Results.Ok(payment);
      });

      app.Run();
    }
  }
}
