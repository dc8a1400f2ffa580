/*
 * Downloads a CSV list of firmware records once, when the downloader is constructed. After that it
 * downloads the bytes of the first record whose device, asset and type match a request. The bytes
 * are returned together with that record as a FirmwareResource.
 */
using CsvHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace gc_commons.Firmware
{
    class FirmwareDownloader
    {
        private WebClient client;
        private IEnumerable<FirmwareRecord> records;
        private string FIRMWARE_CSV_LOCATION = "https://files.example/shared/static/firmware-records.csv";

        public FirmwareDownloader()
        {
            client = new WebClient();
            // Because the CSV is fetched here, a failed download or a failed parse throws out of
            // the constructor.
            loadFirmwareRecords();
        }

        public FirmwareResource DownloadFile(String device, String asset, String type)
        {
            foreach (FirmwareRecord record in records)
            {
                if (record.Device == device && record.Asset == asset && record.Type == type)
                {
                    byte[] content = client.DownloadData(record.Location);
                    return new FirmwareResource(record, content);
                }
            }
            // The result is null when no record matches all three strings exactly, including case.
            return null;
        }

        private void loadFirmwareRecords()
        {
            // parse the CSV
            CsvReader csvReader = new CsvReader(new StringReader(client.DownloadString(FIRMWARE_CSV_LOCATION)));
            // ToList reads every row now, so later searches walk a list and not the open reader.
            records = csvReader.GetRecords<FirmwareRecord>().ToList();
        }
    }
}
