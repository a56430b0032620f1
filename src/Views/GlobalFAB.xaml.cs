/*
 * A floating button view that, when tapped, shares a Hindi referral message with a download link
 * through the system share sheet and then opens a WhatsApp link carrying the same text.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using System;

namespace EldeLio.Views
{
    public partial class GlobalFAB : ContentView
    {
        public GlobalFAB()
        {
            InitializeComponent();
        }

        /// <summary>
        /// WhatsApp opens only after the share sheet call returns. An exception from either call
        /// ends the handler quietly, so a failed share also skips WhatsApp.
        /// </summary>
        private async void OnFabTapped(object sender, EventArgs e)
        {
            try
            {
                // The whole message, not just this link, goes into the wa.me query, escaped so
                // that newlines and Hindi characters survive.
                string link = "https://downloads.example/Home/GetEldeLio";

                // Hindi referral content
                string referText = $"घर बैठे सामान मंगवाएं अब और भी आसान!\n" +
                                   $"👉 अभी डाउनलोड करें: {link}\n" +
                                   $"EldeLio – अब हर ज़रूरत घर तक!";

                // 🔹 Open native share sheet (WhatsApp, Telegram, etc.)
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = referText,
                    Title = "EldeLio ऐप शेयर करें"
                });

                // 🔹 Also open WhatsApp directly
                await Launcher.OpenAsync($"https://wa.me/?text={Uri.EscapeDataString(referText)}");
            }
            catch (Exception)
            {
            }
        }
    }
}
