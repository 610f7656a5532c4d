using SoldeNiaTools.Extras.Communicators;
using SoldeNiaTools.Extras.Helpers;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using SoldeNiaTools.SubCUI.Controls;

public static partial class CameraDiscovery
{
    private static EventHandler readFinishedMessageReturned;

    public static async void ForceReboot(IPAddress ip)
    {
        UpdateProgressDialog updateProgressDialog = new UpdateProgressDialog(UpdateClicked) { StatusText = "Rebooting" };
        updateProgressDialog.Show();
        await ReadFinishedMessage(updateProgressDialog, ip);
    }

    private static async Task ReadFinishedMessage(UpdateProgressDialog updateProgressDialog, IPAddress sender)
    {
        // Polling runs on a worker thread because each ADB shell call blocks.
        await Task.Run(async () =>
        {
            int numTries = 0;
            bool discoveredCamera = false;
            // The loop makes at most three attempts and stops early on the first ready reply. Each
            // attempt waits before it probes.
            while (numTries < 3 && !discoveredCamera)
            {
                WaitBetweenAttempts();
                // Only the first output line is compared. An empty result would throw at index 0.
                if (ADB.Shell(COM.CONFIRM, sender)[0].Equals(ADB.OUTPUT_RDY))
                    discoveredCamera = true;
                ++numTries;
            }
        });
        // The polling is over, so the rebooting dialog goes.
        updateProgressDialog.Close();
        // This is raised whether or not the camera ever reported ready, so handlers cannot treat
        // it as success.
        readFinishedMessageReturned?.Invoke(null, new EventArgs());
    }

    /// <summary>
    /// The dialog's button ends the wait on the user's side: it closes the open progress
    /// dialogs, while the polling goes on to its end.
    /// </summary>
    private static void UpdateClicked()
    {
        foreach (var dialog in System.Windows.Application.Current.Windows.OfType<UpdateProgressDialog>().ToList())
        {
            dialog.Close();
        }
    }

    /// <summary>
    /// A reboot takes a while, so each probe is preceded by a blocking 10 second pause; the
    /// three attempts then cover about half a minute.
    /// </summary>
    private static void WaitBetweenAttempts() => System.Threading.Thread.Sleep(TimeSpan.FromSeconds(10));
}
