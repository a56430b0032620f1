/*
 * Root Shell that swaps the back button's default action for a Yes/No exit prompt, quitting only
 * on Yes.
 */
using EldeLio.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;

namespace EldeLio;

public partial class ShopShell : Shell
{
    public ShopShell()
    {
        InitializeComponent();
    }

    protected override bool OnBackButtonPressed()
    {
        // The override must return at once, so the awaited dialog is queued on the main thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            bool exit = await Shell.Current.DisplayAlert(
                "Exit App", "Do you want to exit?", "Yes", "No");

            if (exit)
            {
                Application.Current?.Quit();
            }
        });
        // True marks the press handled, so the shell never navigates back by itself.
        return true;
    }
}
