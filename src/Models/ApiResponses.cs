/*
 * Defines the data shapes exchanged with the server as JSON, mapped to snake_case keys through
 * JsonPropertyName. They cover store info, the login result and the list of labels to print, which
 * nests orders, items and addons. They also cover the payload that marks an item printed and a
 * plain success/error reply. Initializers give fallback values that System.Text.Json leaves in
 * place when a key is absent from the JSON.
 */
using System.Text.Json.Serialization;
namespace KitchenLabelPrinter.Models;

public class StoreInfo
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("phone")] public string? Phone { get; set; }
    [JsonPropertyName("address")] public string? Address { get; set; }
}

public class LoginResponse
{
    [JsonPropertyName("success")] public bool Success { get; set; }
    [JsonPropertyName("redirect")] public string? Redirect { get; set; }
    [JsonPropertyName("error")] public string? Error { get; set; }
}

public class LabelApiResponse
{
    [JsonPropertyName("success")] public bool Success { get; set; }
    [JsonPropertyName("count")] public int Count { get; set; }
    /// <summary>
    /// Starts empty so callers can iterate even when the response has no labels key.
    /// </summary>
    [JsonPropertyName("labels")] public List<LabelGroup> Labels { get; set; } = new();
    [JsonPropertyName("error")] public string? Error { get; set; }
}

public class LabelGroup
{
    [JsonPropertyName("order_id")] public int OrderId { get; set; }
    /// <summary>
    /// Fallback texts printed when the server omits these keys.
    /// </summary>
    [JsonPropertyName("order_number")] public string OrderNumber { get; set; } = "000000";
    [JsonPropertyName("customer_name")] public string CustomerName { get; set; } = "CONSUMIDOR";
    [JsonPropertyName("table_identifier")] public string TableIdentifier { get; set; } = "PRODUCAO";
    [JsonPropertyName("delivery_method")] public string DeliveryMethod { get; set; } = "delivery";
    [JsonPropertyName("is_table_order")] public bool IsTableOrder { get; set; }
    [JsonPropertyName("is_pos_order")] public bool IsPosOrder { get; set; }
    /// <summary>
    /// Nullable because an order may carry no drawer id.
    /// </summary>
    [JsonPropertyName("drawer_id")] public int? DrawerId { get; set; }
    /// <summary>
    /// Typed as object because its JSON shape is not fixed; System.Text.Json fills such properties
    /// with a JsonElement.
    /// </summary>
    [JsonPropertyName("order_notes")] public object? OrderNotes { get; set; }
    [JsonPropertyName("created_at")] public string? CreatedAt { get; set; }
    [JsonPropertyName("items")] public List<LabelItem> Items { get; set; } = new();
}

public class LabelItem
{
    /// <summary>
    /// An item carries an order item id, a table item id, or both; ItemType defaults to order_item.
    /// </summary>
    [JsonPropertyName("order_item_id")] public int? OrderItemId { get; set; }
    [JsonPropertyName("table_item_id")] public int? TableItemId { get; set; }
    [JsonPropertyName("item_type")] public string ItemType { get; set; } = "order_item";
    [JsonPropertyName("product_name")] public string ProductName { get; set; } = "PRODUTO";
    /// <summary>
    /// Defaults to 1 when the key is missing, so an item counts as one unit rather than zero.
    /// </summary>
    [JsonPropertyName("quantity")] public int Quantity { get; set; } = 1;
    [JsonPropertyName("obs")] public string? Obs { get; set; }
    [JsonPropertyName("formatted_addons")] public List<LabelAddon> FormattedAddons { get; set; } = new();
}

public class LabelAddon
{
    [JsonPropertyName("name")] public string Name { get; set; } = "";
    [JsonPropertyName("quantity")] public int Quantity { get; set; } = 1;
}

/// <summary>
/// Identifies one printed item by its order plus the same nullable item ids that LabelItem carries.
/// </summary>
public class MarkLabelPrintedPayload
{
    [JsonPropertyName("order_id")] public int OrderId { get; set; }
    [JsonPropertyName("order_item_id")] public int? OrderItemId { get; set; }
    [JsonPropertyName("table_item_id")] public int? TableItemId { get; set; }
}

public class GenericApiResponse
{
    [JsonPropertyName("success")] public bool Success { get; set; }
    [JsonPropertyName("error")] public string? Error { get; set; }
}
