/*
 * Describes one order as the server sends it in JSON, each property bound to a snake_case key by
 * JsonPropertyName. Properties with a default keep it when the key is absent, so a payload without
 * items still yields an empty Items list rather than null.
 */
using System.Text.Json.Serialization;

namespace KitchenLabelPrinter.Models
{
    public class KitchenOrder
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        /// <summary>
        /// Typed object so any JSON value deserializes here; System.Text.Json then stores a
        /// JsonElement, which callers must read by its ValueKind. DiscountFormatted, Notes,
        /// ChangeFor and ScheduledTo follow the same rule.
        /// </summary>
        [JsonPropertyName("order_number")] public object? OrderNumber { get; set; }
        [JsonPropertyName("customer_name")] public string CustomerName { get; set; } = "";
        [JsonPropertyName("customer_phone")] public string? CustomerPhone { get; set; }
        [JsonPropertyName("delivery_method")] public string DeliveryMethod { get; set; } = "pickup";
        [JsonPropertyName("payment_method")] public string? PaymentMethod { get; set; }
        [JsonPropertyName("payment_status")] public string? PaymentStatus { get; set; }
        [JsonPropertyName("subtotal_formatted")] public string? SubtotalFormatted { get; set; }
        [JsonPropertyName("delivery_fee_formatted")] public string? DeliveryFeeFormatted { get; set; }
        [JsonPropertyName("total_formatted")] public string TotalFormatted { get; set; } = "";
        [JsonPropertyName("discount_formatted")] public object? DiscountFormatted { get; set; }
        [JsonPropertyName("payment_formatted")] public string? PaymentFormatted { get; set; }
        /// <summary>
        /// Defaults to ENTREGA only when the key is missing from the payload.
        /// </summary>
        [JsonPropertyName("delivery_label")] public string DeliveryLabel { get; set; } = "ENTREGA";
        [JsonPropertyName("accepted_at_formatted")] public string? AcceptedAtFormatted { get; set; }
        [JsonPropertyName("notes")] public object? Notes { get; set; }
        [JsonPropertyName("change_for")] public object? ChangeFor { get; set; }
        [JsonPropertyName("pickup_info")] public string? PickupInfo { get; set; }
        [JsonPropertyName("address_formatted")] public string? AddressFormatted { get; set; }
        [JsonPropertyName("store_name")] public string StoreName { get; set; } = "";
        [JsonPropertyName("store_phone")] public string? StorePhone { get; set; }
        [JsonPropertyName("store_address")] public string? StoreAddress { get; set; }
        /// <summary>
        /// A JSON number is required here; a true or false value makes the whole order fail to
        /// deserialize.
        /// </summary>
        [JsonPropertyName("is_scheduled")] public int IsScheduled { get; set; }
        [JsonPropertyName("scheduled_to")] public object? ScheduledTo { get; set; }
        [JsonPropertyName("loyalty_discount_amount")] public string? LoyaltyDiscountAmount { get; set; }
        [JsonPropertyName("items")] public List<KitchenOrderItem> Items { get; set; } = [];
    }
}
