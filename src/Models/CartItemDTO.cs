/*
 * One cart line from the server's cart search; TotalPrice multiplies the count by ProductMRP and
 * is zero without a product.
 */
using EldeLio.Models;
using System;

namespace EldeLio.Models;

public class CartItemDTO
{
    public EldeLio_Product? Product { get; set; }
    public EldeLio_Shop? Shop { get; set; }

    public int Quantity { get; set; }

    public decimal TotalPrice =>
        Quantity * Convert.ToDecimal(Product?.ProductMRP ?? 0);
}
