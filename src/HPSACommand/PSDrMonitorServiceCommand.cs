/*
 * Runs one of two printer-health actions. Any argument other than /SendReport is passed to the
 * monitor executable in the PSDR modules folder. /SendReport first requires the CIPOptin registry
 * value to be "1". It then reads telemetry records from PrintScanDoctor.dll by reflection, fills
 * in each record's product line, and posts one query string per record through the PostIISLog
 * method of HPSFReport.exe. Finally it asks the monitor executable to delete its telemetry.
 * Product lines come from registry device entries first, and a GetDeviceListInformation web
 * request covers numbers still missing. Each helper catches its own exceptions and only logs them
 * in debug mode.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using IXVEVO.SupportAssistant.Engine.Utils;
using IXVEVO.SupportFramework.Common.Devices;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using static HPSACommand.AWS.AWS;

namespace HPSACommand
{
    /// <summary>
    /// An instance keeps _psdrVersion between GetPSDrTelemetryDataList and FormatPSDrReportData, so
    /// one report run must use the same instance for both.
    /// </summary>
    class PSDrMonitorServiceCommand : ICommand
    {
        /// <summary>
        /// Execute command
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns>
        /// If ‘parameter’ is ‘/SendReport’, return 0 always.
        /// Otherwise, return the HPPSDrPrinterHealthMonitor.exe’s exit code in the Modules\PSDR folder.
        /// If the target file does not exist, return 13.
        /// </returns>
        public int Execute(string parameter)
        {
            // The comparison ignores case, so "/SendReport" and "/SENDREPORT" both take this
            // branch; a null parameter compares unequal and goes to the monitor executable.
            if (string.Compare(parameter, "/sendreport", true) == 0)
            {
                // Without opt-in nothing is read, sent or deleted, and the branch still returns 0.
                if (IsCIPOptedIn())
                {
                    SendPSDrMonitorServiceReport();
                }

                // Report failures never change this result, because SendPSDrMonitorServiceReport
                // logs and swallows every exception.
                return 0;
            }
            else
            {
                string workingDirectory = Path.Combine(PathUtil.ModulesPath, "PSDR");
                string psdrMonitorPath = Path.Combine(PathUtil.ModulesPath, @"PSDR\HPPSDrPrinterHealthMonitor.exe");
                // The monitor runs hidden and is awaited with no time limit (timeout 0) in the
                // PSDR folder. Its exit code becomes the command's result, or a RunProcess code
                // such as 13 when the file is missing.
                return ProcessUtil.RunProcess(psdrMonitorPath, parameter, true, 0, true, workingDirectory);
            }
        }

        /// <summary>
        /// Check if CIP opted in
        /// </summary>
        /// <returns>If 'True', HPSF is opted in, otherwise not opted in.</returns>
        private bool IsCIPOptedIn()
        {
            try
            {
                using RegistryKey hpsfRegistry = Registry.LocalMachine.OpenSubKey(@"Software\" + CommonUtil.Set64BitPath() + @"IXVEVO\HPActiveSupport\HPSF");
                // OpenSubKey gives null for a missing key, which falls through to false.
                if (hpsfRegistry != null)
                {
                    string value = hpsfRegistry.GetValue("CIPOptin", "").ToString();
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - IsCIPOptedIn() - CIPOptin: {value}");
                    }
                    // Only text that is exactly "1" counts. A missing value yields the default ""
                    // and so false, and a DWORD value of 1 also prints as "1".
                    if (value == "1")
                    {
                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - IsCIPOptedIn() - Exception: {exc.Message}");
                }
            }

            // Reached for a missing key, for any value other than "1", and after a registry read
            // that threw.
            return false;
        }

        /// <summary>
        /// Send PSDr monitor service report.
        /// </summary>
        private void SendPSDrMonitorServiceReport()
        {
            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("PSDrMonitorServiceCommand - SendPSDrMonitorServiceReport() - ENTRY");
                }
                string strPath = Path.Combine(PathUtil.ResourcesPath, "HPSFReport.exe");
                // The report assembly is loaded into this process and its code is run, so it is
                // loaded only after the signature check accepts it. A rejected file ends the
                // report with nothing sent or deleted.
                if (!Validation.VerifyHPSignature(strPath))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("PSDrMonitorServiceCommand - SendPSDrMonitorServiceReport() - Failed to validate HPSFReport.exe signature!");
                    }
                    return;
                }

                // PostIISLog is later invoked with a null target, so it must be static and take
                // one string. GetType with true throws if the type is absent. A missing method
                // leaves null, which throws at the first Invoke.
                Assembly HPSFAssembly = Assembly.LoadFile(strPath);
                Type HPSFAppClass = HPSFAssembly.GetType("HPSFReport.HPSFApp", true);
                var postHPSFLogMethod = HPSFAppClass.GetMethod("PostIISLog");

                // An empty list, or null when the library's signature check fails, stops here, so
                // the delete step never runs and the monitor keeps its data.
                List<TelemetryData> telemetryDataList = GetPSDrTelemetryDataList();
                if (telemetryDataList == null || telemetryDataList.Count == 0)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("PSDrMonitorServiceCommand - SendPSDrMonitorServiceReport() - GetTelemetryDataList API returns null or empty!");
                    }
                    return;
                }

                //set product line to telemetry data
                SetPLToTelemetryData(ref telemetryDataList);

                // Each record is posted separately. If any post throws, the loop stops and the
                // catch logs it. DeleteTelemetryData is then skipped, so the monitor keeps all its
                // records, including those already posted.
                foreach (TelemetryData telemetryData in telemetryDataList)
                {
                    postHPSFLogMethod.Invoke(null, new object[] { FormatPSDrReportData(telemetryData) });
                }

                //delete telemetry data
                DeleteTelemetryData();
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - SendPSDrMonitorServiceReport() - Exception: {exc.Message}");
                }
            }
        }

        /// <summary>
        /// Delete PSDr telemetry data
        /// </summary>
        private void DeleteTelemetryData()
        {
            string workingDirectory = Path.Combine(PathUtil.ModulesPath, "PSDR");
            string psdrMonitorPath = Path.Combine(PathUtil.ModulesPath, @"PSDR\HPPSDrPrinterHealthMonitor.exe");
            // The exit code is only logged; a failed delete is not reported to the caller, and the
            // next report run reads the same records again.
            int exitCode = ProcessUtil.RunProcess(psdrMonitorPath, "/deletetelemetry", true, 0, true, workingDirectory);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - DeleteTelemetryData() - HPPSDrPrinterHealthMonitor.exe /deletetelemetry exitCode: {exitCode}");
            }
        }

        /// <summary>
        /// Used by GetPSDrTelemetryDataList both for the signature check and for loading the
        /// library.
        /// </summary>
        private string _psdrPath = Path.Combine(PathUtil.ModulesPath, @"PSDR\PrintScanDoctor.dll");
        /// <summary>
        /// Set from the loaded library's assembly version and sent as Ver in every report; it stays
        /// empty if the library was never loaded.
        /// </summary>
        private string _psdrVersion = "";

        #region Retrieve PSDr Telemetry Data

        /// <summary>
        /// Retrieve PSDr telemetry data from PrintScanDoctor.dll
        /// </summary>
        /// <returns></returns>
        private List<TelemetryData> GetPSDrTelemetryDataList()
        {
            // Each printer entry is flattened into one TelemetryData per item of its
            // PrinterDataList, and every record gets a copy of the printer's PrintQueue,
            // ProductNumber and PrinterUuid. For example, a printer with three data items yields
            // three records that share those three values.
            List<TelemetryData> telemetryDataList = new List<TelemetryData>();
            try
            {
                // A failed check returns null rather than an empty list; the caller treats both
                // the same.
                if (!Validation.VerifyHPSignature(_psdrPath))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("PSDrMonitorServiceCommand - GetPSDrTelemetryDataList() - Failed to validate PrintScanDoctor.dll signature!");
                    }
                    return null;
                }

                Assembly assembly = Assembly.LoadFrom(_psdrPath);
                _psdrVersion = assembly.GetName().Version.ToString();

                // The type needs a public parameterless constructor and a public
                // GetTelemetryDataList method. The result is cast to IList, so a null return
                // throws at the loop and is caught below.
                var psdrType = assembly.GetType("Hp.PrintScanDoctor.PrintScanDoctor", true);
                var printPsd = psdrType.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });
                var method = psdrType.GetMethod("GetTelemetryDataList");
                var printerTelemetryList = method.Invoke(printPsd, new object[] { });

                foreach (var data in (System.Collections.IList)printerTelemetryList)
                {
                    Type telemetryDataType = data.GetType();
                    // Properties are read by name. A missing property makes GetValue throw, which
                    // ends the whole read, and the casts require string values.
                    string printQueue = (string)telemetryDataType.GetProperty("PrintQueue").GetValue(data);
                    string productNumber = (string)telemetryDataType.GetProperty("ProductNumber").GetValue(data);
                    string printerUuid = (string)telemetryDataType.GetProperty("PrinterUuid").GetValue(data);

                    var printerDataListValue = telemetryDataType.GetProperty("PrinterDataList").GetValue(data);
                    // A PrinterDataList that is null or is not a collection is skipped, so that
                    // printer contributes no records.
                    if (printerDataListValue is System.Collections.ICollection printerDataList)
                    {
                        foreach (var printerData in printerDataList)
                        {
                            TelemetryData telemetryData = new TelemetryData();
                            telemetryData.PrintQueue = printQueue;
                            telemetryData.ProductNumber = productNumber;
                            telemetryData.PrinterUuid = printerUuid;

                            // Guid, DateTime and Data are looked up on each item's own runtime
                            // type, so any item type works as long as it has these three string
                            // properties.
                            PropertyInfo guidProp = printerData.GetType().GetProperty("Guid");
                            telemetryData.Guid = (string)guidProp.GetValue(printerData);
                            PropertyInfo dateTimeProp = printerData.GetType().GetProperty("DateTime");
                            telemetryData.DateTime = (string)dateTimeProp.GetValue(printerData);
                            PropertyInfo dataProp = printerData.GetType().GetProperty("Data");
                            telemetryData.Data = (string)dataProp.GetValue(printerData);

                            telemetryDataList.Add(telemetryData);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - GetPSDrTelemetryDataList() - Exception: {exc.Message}");
                }
            }

            // After an exception the records added before it are still returned, so a partial list
            // can be reported.
            return telemetryDataList;
        }

        /// <summary>
        /// Holds one data item together with its printer's fields, in a type independent of the
        /// library's own classes. ProductLine is never read from the library; only
        /// SetPLToTelemetryData fills it.
        /// </summary>
        private class TelemetryData
        {
            /// <summary>
            /// The device print queue name
            /// </summary>
            public string PrintQueue { get; set; }

            /// <summary>
            /// The device product number
            /// </summary>
            public string ProductNumber { get; set; }

            /// <summary>
            /// The device product line
            /// </summary>
            public string ProductLine { get; set; }

            /// <summary>
            /// The device UUID
            /// </summary>
            public string PrinterUuid { get; set; }

            /// <summary>
            /// The internal session ID used for uniquely identifying print data report
            /// </summary>
            public string Guid { get; set; }

            /// <summary>
            /// The timestamp at data creation
            /// </summary>
            public string DateTime { get; set; }

            /// <summary>
            /// The data collected from printer spooler or printer web services
            /// </summary>
            public string Data { get; set; }
        }

        #endregion

        #region Retrieve product line of installed printers

        /// <summary>
        /// Appended product line to telemetry data
        /// </summary>
        /// <param name="telemetryDataList"></param>
        private void SetPLToTelemetryData(ref List<TelemetryData> telemetryDataList)
        {
            try
            {
                // The registry is tried first, keyed by the full product number. Only numbers
                // still lacking a product line afterwards are sent to GetProductLineFromAWS.
                Dictionary<string, string> productLineDictRegistry = GetProductLineFromRegistry();
                if (productLineDictRegistry.Count > 0)
                {
                    foreach (TelemetryData telemetryData in telemetryDataList)
                    {
                        // A product line that is already set is never overwritten.
                        if (!string.IsNullOrEmpty(telemetryData.ProductNumber) &&
                            string.IsNullOrEmpty(telemetryData.ProductLine) &&
                            productLineDictRegistry.ContainsKey(telemetryData.ProductNumber))
                        {
                            telemetryData.ProductLine = productLineDictRegistry[telemetryData.ProductNumber];
                        }
                    }
                }

                // Collects the distinct product numbers that still have no line, in first-seen
                // order, so each is requested only once. For example, records numbered A, B, A
                // where only B was found in the registry give the list [A].
                List<string> leftPNList = new List<string>();
                foreach (TelemetryData telemetryData in telemetryDataList)
                {
                    if (!string.IsNullOrEmpty(telemetryData.ProductNumber) &&
                        string.IsNullOrEmpty(telemetryData.ProductLine) &&
                        !leftPNList.Contains(telemetryData.ProductNumber))
                    {
                        leftPNList.Add(telemetryData.ProductNumber);
                    }
                }
                // With nothing left to look up, no web request is made.
                if(leftPNList.Count == 0)
                {
                    return;
                }
                var productLineDictAWS = GetProductLineFromAWS(leftPNList);
                if (productLineDictAWS.Count > 0)
                {
                    foreach (TelemetryData telemetryData in telemetryDataList)
                    {
                        // Unlike the registry pass, which matched the full number, this lookup
                        // trims the record's number at "#" to match the keys of the web results.
                        if (!string.IsNullOrEmpty(telemetryData.ProductNumber) &&
                            string.IsNullOrEmpty(telemetryData.ProductLine) &&
                            productLineDictAWS.ContainsKey(FormatProductNumber(telemetryData.ProductNumber)))
                        {
                            telemetryData.ProductLine = productLineDictAWS[FormatProductNumber(telemetryData.ProductNumber)];
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // An exception keeps the product lines already assigned, and the report goes on
                // with the remaining lines empty.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - SetPLToTelemetryData() - Exception: {exc.Message}");
                }
            }
        }

        /// <summary>
        /// Builds the query string passed to PostIISLog, one per record. ProductNumber and Data are
        /// URL-encoded, and the other values are appended as they are; Type is always 0.
        /// </summary>
        private string FormatPSDrReportData(TelemetryData telemetryData)
        {
            // Parse throws on a null or unparsable value. That exception reaches
            // SendPSDrMonitorServiceReport's catch, so this record and all later ones are not
            // posted and no delete follows. A timestamp with an offset is converted to local time,
            // so Dt is the local calendar day.
            DateTime date = DateTime.Parse(telemetryData.DateTime); //"2024-12-17T15:00:39.4606852-08:00"
            string reportData =
                "?App=PSDrMonitor" +
                "&Ver=" + _psdrVersion     +
                "&DevicePn=" + HttpUtility.UrlEncode(telemetryData.ProductNumber) +
                "&DevicePL=" + telemetryData.ProductLine +
                "&DeviceUUID=" + telemetryData.PrinterUuid +
                "&d=" + HttpUtility.UrlEncode(telemetryData.Data) +
                "&SessionId=" + telemetryData.Guid +
                "&Dt=" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) +
                "&Type=0";
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - FormatPSDrReportData() - reportData: {reportData}");
            }

            return reportData;
        }

        /// <summary>
        /// Get printer product line from registry
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, string> GetProductLineFromRegistry()
        {
            // HKLM entries are read before HKCU, and the first entry for a product number is kept.
            Dictionary<string, string> productLineDict = new Dictionary<string, string>();
            try
            {
                // 64-bit HPPPA device list
                var hppaRegistryPath64 = @"Software\" + CommonUtil.Set64BitPath() + @"IXVEVO\HPActiveSupport\Devices";
               
                // HPSF device list.
                var hpsfRegistryPath = @"Software\IXVEVO\HPSF\Devices";

                // Open HPPPAPrinterReport device list at HKLM
                using var hppaHKLMRegistry = Registry.LocalMachine.OpenSubKey(hppaRegistryPath64);
                // Each subkey under Devices describes one device; a subkey missing either value is
                // ignored.
                if (hppaHKLMRegistry != null)
                {
                    var subKeyNames = hppaHKLMRegistry.GetSubKeyNames();
                    if (subKeyNames is { Length: > 0 })
                    {
                        foreach (string subKeyName in subKeyNames)
                        {
                            // If a subkey cannot be read, the exception skips the rest of the
                            // scan, including the HKCU list, and the entries found so far are
                            // returned.
                            using var printerRegistry = hppaHKLMRegistry.OpenSubKey(subKeyName);

                            string productNumber = printerRegistry.GetValue("ProductNumber", "").ToString();
                            string productLineCode = printerRegistry.GetValue("ProductLineCode", "").ToString();
                            // Keys are compared case-sensitively, so "ab1" and "AB1" become
                            // separate entries.
                            if(!string.IsNullOrEmpty(productNumber) && !string.IsNullOrEmpty(productLineCode) && !productLineDict.ContainsKey(productNumber))
                            {
                                productLineDict.Add(productNumber, productLineCode);
                            }
                        }
                    }
                }

                // Open HPSF report device list at HKCU
                using var hpsfHKCURegistry = Registry.CurrentUser.OpenSubKey(hpsfRegistryPath + @"\");
                // This list is read without the Set64BitPath prefix and from the current user's
                // hive, so it reflects the account running this command.
                if (hpsfHKCURegistry != null)
                {
                    var subKeyNames = hpsfHKCURegistry.GetSubKeyNames();
                    if (subKeyNames is { Length: > 0 })
                    {
                        foreach (string subKeyName in subKeyNames)
                        {
                            using var printerRegistry = hpsfHKCURegistry.OpenSubKey(subKeyName);
                            string productNumber = printerRegistry.GetValue("ProductNumber", "").ToString();
                            string productLineCode = printerRegistry.GetValue("ProductLineCode", "").ToString();
                            if (!string.IsNullOrEmpty(productNumber) && !string.IsNullOrEmpty(productLineCode) && !productLineDict.ContainsKey(productNumber))
                            {
                                productLineDict.Add(productNumber, productLineCode);
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - GetProductLineFromRegistry() - Exception: {exc.Message}");
                }
            }

            return productLineDict;
        }

        private Dictionary<string, string> GetProductLineFromAWS(List<string> pnList)
        {
            // Sends one GetDeviceListInformation request for all numbers and maps each returned
            // ProductNumber to its ProductLineCode. Any failure leaves the dictionary empty or
            // holding only the entries added before the failure.
            Dictionary<string, string> productLineDict = new Dictionary<string, string>();
            try
            {
                GetDeviceListInformationRequest deviceListRequest = new GetDeviceListInformationRequest();
                deviceListRequest.LanguageCode = CommonUtil.MappedLanguageCode;
                deviceListRequest.DeviceList = new List<DeviceInformation>();
                foreach (string productNumber in pnList)
                {
                    DeviceInformation deviceInfo = new DeviceInformation();
                    // Only the text before "#" is sent, and SetPLToTelemetryData looks the answer
                    // up by that trimmed number too.
                    deviceInfo.ProductNumber = FormatProductNumber(productNumber);
                    deviceInfo.IsSamsung = false;
                    deviceListRequest.DeviceList.Add(deviceInfo);
                }
                // The request is serialized by SerializeUtil and the reply is parsed as JSON. A
                // reply that parses to null, or that has no DeviceList, leaves the dictionary
                // empty.
                string requestData = SerializeUtil.Serialize(deviceListRequest);
                string requestResult = WebPost(requestData, "GetDeviceListInformation");
                GetDeviceListInformationResponse deviceListInfoResponse =
                    JsonHelper.JsonDeserialize<GetDeviceListInformationResponse>(requestResult);
                if (deviceListInfoResponse != null && deviceListInfoResponse.DeviceList != null)
                {
                    foreach (var deviceListInfo in deviceListInfoResponse.DeviceList)
                    {
                        // Add throws when a product number is returned twice or is null; the catch
                        // then keeps only the entries added before that one.
                        productLineDict.Add(deviceListInfo.ProductNumber, deviceListInfo.ProductLineCode);
                    }
                }

            }
            catch (Exception exc)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"PSDrMonitorServiceCommand - GetProductLineFromAWS() - Exception: {exc.Message}");
                }
            }

            return productLineDict;
        }

        /// <summary>
        /// Format product number.
        /// </summary>
        /// <param name="productNumber"></param>
        /// <returns>If product number contains "#", return PN before "#". Otherwise, return original.</returns>
        private string FormatProductNumber(string productNumber)
        {
            if (!string.IsNullOrEmpty(productNumber))
            {
                int poundIndex = productNumber.IndexOf("#");
                // Requiring an index above 0 leaves a "#" in the first position in place.
                // "ABC12#XYZ" gives "ABC12", while "#ABC" and "ABC" come back unchanged, and null
                // or empty input is returned as is.
                if (poundIndex > 0)
                {
                    return productNumber.Substring(0, poundIndex);
                }
            }

            return productNumber;
        }

        #endregion
    }
}
