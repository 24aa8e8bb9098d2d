using System.Text.Json.Serialization;

namespace KitchenLabelPrinter.Models
{
    /// <summary>
    /// One item of a KitchenOrder as the panel API sends it.
    /// </summary>
    public class KitchenOrderItem
    {
        [JsonPropertyName("id")] public int Id { get; set; }
        [JsonPropertyName("product_name")] public string ProductName { get; set; } = "";
        [JsonPropertyName("quantity")] public int Quantity { get; set; } = 1;
        [JsonPropertyName("obs")] public string? Obs { get; set; }
    }
}
