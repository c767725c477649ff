/*
 * Drives the app end to end. Each test starts the in-memory web API on a free port and points the
 * app's base address at it. It then builds a Phone host, which creates the app, and types, taps,
 * scans and answers alerts as text commands. Each test checks the printed screen and the server's
 * Store. The app's settings and MessagingCenter are static, so tests run one at a time, and each
 * test disposes its phone and server.
 */
using CQDelivery.Host;
using CQWebAPI;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using AppUtility = CQDelivery.Utility.Utility;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CQDelivery.Tests;

// Each job of the app, driven through the host as a user does, against the web API stand-in.
public class JobTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system choose a free port; the actual address is read back from
    /// server.Urls once the server has started.
    /// </summary>
    readonly WebApplication server = WebApi.Build("--urls", "http://127.0.0.1:0");
    readonly Store store;
    readonly Phone phone;

    public JobTests()
    {
        server.StartAsync().GetAwaiter().GetResult();
        // This is the same Store instance the endpoints change, so tests can check its rows and
        // completed transactions directly.
        store = server.Services.GetRequiredService<Store>();
        // Set before the Phone is made, because the Phone creates the app in its constructor and
        // runs it until idle.
        AppUtility.HotName = server.Urls.First();
        phone = new Phone();
    }

    public void Dispose()
    {
        // Unsubscribes from the static MessagingCenter, so alerts raised by later tests' pages
        // don't reach this phone's list.
        phone.Dispose();
        server.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Runs the commands in order and returns only the screen after the last one.
    /// </summary>
    string Run(params string[] commands)
    {
        string screen = null;
        foreach (string command in commands)
            screen = phone.Run(command);
        return screen;
    }

    string LogIn() => Run("type txtUserName driver1", "type txtPassword truck123", "tap btnLogin");

    string AddBox(string barCode) => Run("type txtbarCode " + barCode, "tap btnOffLoad");

    [Fact]
    public void LogInOpensTheDashBoard()
    {
        Assert.StartsWith("=== DashBoard", LogIn());
        Assert.IsType<Xamarin.Forms.NavigationPage>(phone.App.MainPage);
    }

    [Fact]
    public void LogInRefusesEmptyWrongAndUnreachable()
    {
        Assert.Contains("** Error: Please enter user name and password. **", Run("type txtUserName driver1", "tap btnLogin"));
        Assert.Contains("** Login Alert!: Wrong user name or password. **", Run("answer Ok", "type txtPassword van456", "tap btnLogin"));
        Run("answer Ok", "type txtPassword truck123");
        // StopAsync goes to the thread pool because the phone made itself this thread's
        // SynchronizationContext; continuations posted to it would sit in a queue that nothing
        // pumps during Wait.
        Task.Run(() => server.StopAsync()).Wait();
        Assert.Contains("** Error: Something went wrong. Please try again. **", Run("tap btnLogin"));
        Assert.StartsWith("=== MainPage", Run("answer Ok"));
    }

    [Fact]
    public void EyeShowsAndHidesThePassword()
    {
        Assert.Contains("Entry txtPassword (Password): secret", Run("type txtPassword secret", "tap eye32.png"));
        Assert.Contains("Entry txtPassword (Password): ******", Run("tap eye32.png"));
    }

    [Fact]
    public void LogOutAsksFirst()
    {
        LogIn();
        Assert.Contains("Are you sure you want Log out?", Run("tap Log out"));
        Assert.StartsWith("=== DashBoard", Run("answer No"));
        Assert.StartsWith("=== MainPage", Run("tap Log out", "answer Yes"));
    }

    [Fact]
    public void OffLoadByBoxesStartsOrTakesUpTheTransaction()
    {
        LogIn();
        Assert.StartsWith("=== OffLoad", Run("tap btnOffLoad"));
        string transaction = AppUtility.TransactionNumber;
        Assert.StartsWith("TRN", transaction);
        AddBox("BX1001");
        // Reopening the off-load page lists the box already added as row 1, J:5001, and keeps the
        // transaction number, since the server hands back the user's open transaction.
        Assert.Contains("1. J:5001", Run("back", "tap btnOffLoad"));
        Assert.Equal(transaction, AppUtility.TransactionNumber);
    }

    [Fact]
    public void OffLoadByOrderOrInvoiceChecksTheNumber()
    {
        LogIn();
        Assert.Contains("Order Number", Run("tap btnOffLoadOrder"));
        Assert.Contains("** Alert!: Please scan or input order number **", Run("tap btnNext"));
        Assert.Contains("** Alert!: Order number ORD999 was not found. **", Run("answer Ok", "type txtOrderNumber ORD999", "tap btnNext"));
        Assert.StartsWith("=== OffLoad", Run("answer Ok", "type txtOrderNumber ORD100", "tap btnNext"));
        Assert.Equal("ORD100", AppUtility.OffLoadNumber);
        // BX2001 has a different order number on the server, so the insert is refused and the
        // server's message shows as an alert.
        Assert.Contains("** Alert!: Box BX2001 is not in order ORD100. **", AddBox("BX2001"));

        Assert.Contains("Invoice Number", Run("answer Ok", "back", "tap btnOffLoadInvoice"));
        // The invoice number goes into the same txtOrderNumber entry, and the box refused under
        // the order is accepted under its invoice.
        Assert.StartsWith("=== OffLoad", Run("type txtOrderNumber INV902", "tap btnNext"));
        Assert.Contains("1. J:6001", AddBox("BX2001"));
    }

    [Fact]
    public void ScanFillsTheOrderNumberOrAddsTheBox()
    {
        LogIn();
        // A scan takes effect only while a visible scanner is scanning, which btnScan brings up
        // here.
        Assert.Contains("Entry txtOrderNumber: ORD200", Run("tap btnOffLoadOrder", "tap btnScan", "scan ORD200"));
        Assert.Contains("1. J:6002", Run("tap btnNext", "tap btnScanBox", "scan BX2002"));
    }

    [Fact]
    public void AddBoxListsItAndClearsTheEntry()
    {
        LogIn();
        Assert.DoesNotContain("btnComplete", Run("tap btnOffLoad"));
        string screen = AddBox("BX1001");
        Assert.Contains("1. J:5001 [Delete]", screen);
        Assert.Contains("[Complete] btnComplete", screen);
        // The trailing newline shows the entry is empty: nothing is printed after the colon.
        Assert.Contains("Entry txtbarCode (Box Number): \n", screen);
        Assert.Single(store.Rows, row => row.JobId == 5001 && row.TransactionNumber == AppUtility.TransactionNumber);
    }

    [Fact]
    public void AddBoxRefusesEmptyUnknownAndRepeatedBoxes()
    {
        LogIn();
        Run("tap btnOffLoad");
        Assert.Contains("** Alert!: Please scan or input box number **", Run("tap btnOffLoad"));
        Assert.Contains("** Alert!: Box BX0000 was not found. **", Run("answer Ok", "type txtbarCode BX0000", "tap btnOffLoad"));
        Run("answer Ok");
        AddBox("BX1001");
        Assert.Contains("** Alert!: Box BX1001 is already off-loaded. **", AddBox("BX1001"));
        Assert.Single(store.Rows);
    }

    [Fact]
    public void DeleteBoxAsksFirst()
    {
        LogIn();
        Run("tap btnOffLoad");
        AddBox("BX1001");
        // "tap 1 Delete" finds the Delete button inside the first list row.
        Assert.Contains("** Confirmation: Are you sure you want to delete the J:5001 box? **", Run("tap 1 Delete"));
        Assert.Contains("1. J:5001", Run("answer No"));
        string screen = Run("tap 1 Delete", "answer Yes");
        Assert.DoesNotContain("J:5001", screen);
        Assert.DoesNotContain("btnComplete", screen);
        Assert.Empty(store.Rows);
    }

    [Fact]
    public void CompleteWithoutSignatureClosesTheTransaction()
    {
        LogIn();
        Run("tap btnOffLoad");
        AddBox("BX1001");
        AddBox("BX1002");
        Assert.Contains("Are you sure you want to complete 2 Boxes?", Run("tap btnComplete"));
        Run("answer No");
        Assert.Empty(store.Completed);
        Assert.Contains("** Alert: Successfully completed. **", Run("tap btnComplete", "answer Yes"));
        Assert.StartsWith("=== DashBoard", Run("answer Ok"));
        Assert.Contains(AppUtility.TransactionNumber, store.Completed);
    }

    [Fact]
    public void CompleteWithSignatureSendsNameAndSignature()
    {
        LogIn();
        Run("tap btnOffLoad");
        AddBox("BX3001");
        Assert.Contains("** Error: Please enter name. **", Run("tap btnCompSign", "tap Complete"));
        Assert.Contains("** Error: Signature required. **", Run("answer Ok", "type txtName Mary Major", "tap Complete"));
        Assert.Contains("Are you sure you want to complete 1 Boxes?", Run("answer Ok", "sign 10,10 60,80 120,20", "tap Complete"));
        Assert.Contains("** Alert: Successfully completed. **", Run("answer Yes"));
        Assert.StartsWith("=== DashBoard", Run("answer Ok"));
        Assert.Contains(AppUtility.TransactionNumber, store.Completed);
        // The server writes the signature to the temp folder under the transaction number; the
        // file must begin with the four-byte PNG signature.
        byte[] png = File.ReadAllBytes(Path.Combine(Path.GetTempPath(), AppUtility.TransactionNumber + ".png"));
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
    }

    [Fact]
    public void BackButtonLeavesEachPage()
    {
        LogIn();
        Assert.StartsWith("=== DashBoard", Run("tap btnOffLoadOrder", "back"));
        Assert.Contains("Entry txtOrderNumber: \n", Run("tap btnOffLoadOrder", "tap btnScan", "back"));
        Assert.StartsWith("=== DashBoard", Run("back", "tap btnOffLoad", "back"));
        Run("tap btnOffLoad");
        AddBox("BX1001");
        // Backing out of the signature page and of the box scanner returns to the list, with the
        // box still there and no row added.
        Assert.Contains("1. J:5001", Run("tap btnCompSign", "back"));
        Assert.Contains("1. J:5001", Run("tap btnScanBox", "back"));
        Assert.Single(store.Rows);
    }
}
