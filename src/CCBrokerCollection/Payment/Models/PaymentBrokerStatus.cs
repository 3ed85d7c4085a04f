/*
 * Outcome of a payment provider call: Success and Message report failure, and the other fields are
 * read from the provider's JSON reply.
 */
namespace CCBrokerCollection.Payment.Models
{
  public class PaymentBrokerStatus
  {
    public bool Success { get; set; }
    public string Message { get; set; }
    public string TransactionId { get; set; }
    public string OrderNumber { get; set; }
    public double Amount { get; set; }
    public string Currency { get; set; }
    public string Status { get; set; }
    public string PaymentLink { get; set; }
  }
}
