/*
 * Holds one cart line (a product, its shop and a quantity text) and raises change notifications.
 * Setting Quantity re-derives TotalPrice from the product's sale unit and price; changing Product
 * alone does not.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EldeLio.Models
{
	public class CartItem : INotifyPropertyChanged
	{
		private string _quantity;
		private decimal _totalPrice;

		public EldeLio_Product Product { get; set; }
		public EldeLio_Shop Shop { get; set; }

		public string Quantity
		{
			get => _quantity;
			set
			{
				if (_quantity != value)
				{
					_quantity = value;
					OnPropertyChanged(nameof(Quantity));
					UpdateTotalPrice();
				}
			}
		}

		public decimal TotalPrice
		{
			get => _totalPrice;
			set
			{
				if (_totalPrice != value)
				{
					_totalPrice = value;
					OnPropertyChanged(nameof(TotalPrice));
				}
			}
		}

		public decimal BaseMRP => Product?.BaseMRP ?? 0;

		/// <summary>
		/// With sale unit kg, "500gm" parses as 500 and is divided by 1000, giving 0.5. Other units
		/// or unparsable text leave quantity at 0, so the total becomes 0.
		/// </summary>
		private void UpdateTotalPrice()
		{
			// Returns without touching TotalPrice, so any earlier total remains.
			if (Product == null || string.IsNullOrWhiteSpace(Quantity)) return;

			var saleType = Product.ProductSaleIn?.Trim().ToLower();
			var quantityStr = Quantity.Trim().ToLower();
			decimal quantity = 0;

			if (saleType == "kg")
			{
				if (quantityStr.EndsWith("kg"))
					quantityStr = quantityStr.Replace("kg", "");
				else if (quantityStr.EndsWith("gm"))
				{
					quantityStr = quantityStr.Replace("gm", "");
					if (decimal.TryParse(quantityStr, out var grams))
						quantity = grams / 1000;
				}
				else
					decimal.TryParse(quantityStr, out quantity);

				// Parses the unit-stripped text when the kg branch produced nothing; for example,
				// "2kg" becomes "2", giving 2.
				if (quantity == 0) decimal.TryParse(quantityStr, out quantity);
			}
			else if (saleType == "pc" || saleType == "pcs")
			{
				decimal.TryParse(quantityStr, out quantity);
			}

			// Falls back to ProductMRP when BaseMRP is zero or negative.
			var mrp = BaseMRP > 0 ? BaseMRP : Convert.ToDecimal(Product.ProductMRP);
			TotalPrice = mrp * quantity;
		}


		public event PropertyChangedEventHandler? PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string name = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
		}
	}
}
