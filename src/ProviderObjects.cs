namespace Blackhawk.ProviderObjects
{
    /// <summary>
    /// The keys of the provider's card lookup: pid is the card number and productId its product.
    /// </summary>
    public class CardDetailsRequest
    {
        public string pid { get; set; }
        public string productId { get; set; }
    }

    /// <summary>
    /// The outcome of a card lookup: card on a 2xx answer, errorResponse on any other.
    /// </summary>
    public class CardDetailsResponse
    {
        public Card card { get; set; }
        public ErrorResponse errorResponse { get; set; }
    }

    /// <summary>
    /// The card as the provider answers it.
    /// </summary>
    public class Card
    {
        public decimal balance { get; set; }
    }

    /// <summary>
    /// The body of a failed provider answer.
    /// </summary>
    public class ErrorResponse
    {
        public ErrorDetails[] errors { get; set; }
    }

    /// <summary>
    /// One provider error, such as card.invalid.identifier.
    /// </summary>
    public class ErrorDetails
    {
        public string errorCode { get; set; }
    }
}
