// Does Android's part in the stand-in: launches MainActivity (OnCreate, OnResume) and turns
// stdin lines into device input: "gps LAT LON", "scan BARCODE", "quit" (OnPause, then exit).
using System;
using System.Globalization;
using Android.Content;
using Android.Stub;
using com.valtatia.ProofOfDelivery.Droid;

MainActivity maActivity = Handset.Launch<MainActivity>("com.valtatia.ProofOfDelivery");

string strLine;
while ((strLine = Console.ReadLine()) != null)
{
    string[] astrWords = strLine.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (astrWords.Length == 0)
        continue;

    switch (astrWords[0])
    {
        case "gps" when astrWords.Length == 3:
            Handset.ReportLocation(double.Parse(astrWords[1], CultureInfo.InvariantCulture), double.Parse(astrWords[2], CultureInfo.InvariantCulture));
            break;

        case "scan" when astrWords.Length >= 2:
            Handset.SendBroadcast(new Intent(ScannerReceiver.ACTION_SCAN).PutExtra(ScannerReceiver.EXTRA_BARCODE, strLine.Substring(strLine.IndexOf(' ') + 1).Trim()));
            break;

        case "quit":
            Handset.Pause(maActivity);
            return;

        default:
            Console.WriteLine("Input: gps LAT LON | scan BARCODE | quit");
            break;
    }
}

Handset.Pause(maActivity);
