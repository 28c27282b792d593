/*
 * Stores the SCAN_BARCODE1 text of each received broadcast in a static field, null if absent,
 * before raising TriggerScan, so every handler reads the new barcode.
 */
using System;
using Android.Content;

namespace LorroRel
{
    //**********  RECEIVES THE NEWLAND SCANNER'S RESULT (nlscan.action.SCANNER_RESULT) FOR THE SCAN PAGE  *********//
    [BroadcastReceiver(Enabled = true)]
    public class ScanReceiver : BroadcastReceiver
    {
        public static string scanResult_ASCII;
        public static event Action TriggerScan;

        public override void OnReceive(Context context, Intent intent)
        {
            scanResult_ASCII = intent.GetStringExtra("SCAN_BARCODE1");
            TriggerScan?.Invoke();
        }
    }
}
