/*
 * Holds the send and receive transfer settings for one FEKey. RefreshSetting fetches that key's
 * settings from FileExchangeService and replaces both lists, keeping the old ones if the call
 * throws.
 */
using System.Collections.Generic;
using FileExchangeService2015.FES;

namespace FileExchangeService2015
{
    public class TransferSettings
    {
        public List<TransferSetting> SendSettings { get; set; }
        public List<TransferSetting> ReceiveSettings { get; set; }
        public string FEKey { get; set; }
        public TransferSettings()
        {

        }

        public void RefreshSetting()
        {
            FileExchangeService service = new FileExchangeService();
            try
            {
                TransferSettings settings = service.LoadTransferSetting(this.FEKey);
                this.SendSettings = settings.SendSettings;
                this.ReceiveSettings = settings.ReceiveSettings;
            }
            catch { }
        }
    }
}
