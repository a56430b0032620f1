/*
 * Builds the shop transactions page from its XAML layout and adds no other behavior.
 */
using System.Net.Http;
using Newtonsoft.Json;
using EldeLio.Models;
using EldeLio.Services;

namespace EldeLio.Views
{
    public partial class ShopTransactionsPage : ContentPage
    {
        public ShopTransactionsPage()
        {
            InitializeComponent();

        }
    }
}
