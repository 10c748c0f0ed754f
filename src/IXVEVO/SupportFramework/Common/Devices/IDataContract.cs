/*
 * Defines the data contracts for a device-list information exchange. The request carries language,
 * country and a list of device identifiers. The response carries per-device product properties, a
 * nullable fallback flag and a list of faults. Each DataMember name equals its property name, so
 * the JSON keys written by DataContractJsonSerializer match the C# names exactly. Constructors
 * with all-optional parameters let callers set any subset of fields; unset ones stay null, and
 * nullable value types keep null distinct from false or zero.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace IXVEVO.SupportFramework.Common.Devices
{
    [DataContract]
    public class GetDeviceListInformationRequest
    {
        /// <summary>
        /// A call with no arguments binds to this parameterless overload rather than the
        /// all-optional one; both give the same all-null object.
        /// </summary>
        public GetDeviceListInformationRequest() { }
        public GetDeviceListInformationRequest(string languageCode = null, string countryCode = null, IList<DeviceInformation> deviceList = null)
        {
            LanguageCode = languageCode;
            CountryCode = countryCode;
            DeviceList = deviceList;
        }
        [DataMember(Name = "LanguageCode")]
        public string LanguageCode { get; set; }

        [DataMember(Name = "CountryCode")]
        public string CountryCode { get; set; }

        [DataMember(Name = "DeviceList")]
        public IList<DeviceInformation> DeviceList { get; set; }
    }

    [DataContract]
    public class GetDeviceListInformationResponse
    {
        /// <summary>
        /// There is no parameterless constructor here. DataContractJsonSerializer creates instances
        /// without running constructors, so it can still read this type.
        /// </summary>
        public GetDeviceListInformationResponse(IList<DeviceInfoProperties> deviceList = null, bool? fallbackResponse = null, IList<Fault> faultItemList = null)
        {
            DeviceList = deviceList;
            FallbackResponse = fallbackResponse;
            FaultItemList = faultItemList;
        }
        [DataMember(Name = "DeviceList")]
        public IList<DeviceInfoProperties> DeviceList { get; set; }

        [DataMember(Name = "FallbackResponse")]
        public bool? FallbackResponse { get; set; }

        [DataMember(Name = "FaultItemList")]
        public IList<Fault> FaultItemList { get; set; }
    }

    [DataContract]
    public class DeviceInformation
    {
        public DeviceInformation() { }
        /// <summary>
        /// A call with no arguments binds to the parameterless overload instead; named arguments
        /// such as isSamsung: true set a single field.
        /// </summary>
        public DeviceInformation(string serialNumber = null, string productNumber = null, string productName = null, bool? isSamsung = null)
        {
            SerialNumber = serialNumber;
            ProductNumber = productNumber;
            ProductName = productName;
            IsSamsung = isSamsung;
        }

        [DataMember(Name = "SerialNumber")]
        public string SerialNumber { get; set; }

        [DataMember(Name = "ProductNumber")]
        public string ProductNumber { get; set; }

        [DataMember(Name = "ProductName")]
        public string ProductName { get; set; }

        /// <summary>
        /// Nullable so a device with this flag unset can be told apart from one explicitly marked
        /// false.
        /// </summary>
        [DataMember(Name = "IsSamsung")]
        public bool? IsSamsung { get; set; }
    }

    [DataContract]
    public class DeviceInfoProperties
    {
        public DeviceInfoProperties() {}
        /// <summary>
        /// All fourteen parameters are optional and assigned to their matching properties. Named
        /// arguments are the practical way to set a few, e.g. new DeviceInfoProperties(productName:
        /// "x", identified: true).
        /// </summary>
        public DeviceInfoProperties(string productName=null, string productNumber=null, string productLineCode=null, int? productType=null, string productNameOID=null, string productSeriesOID=null, 
            string supportLink=null, string faqLink=null, string manualLink=null, string imageLink=null, string detectMethod=null, string productBigSeriesOID=null, string productAudience=null, bool? identified=null)
        {
            ProductName = productName;
            ProductNumber = productNumber;
            ProductLineCode = productLineCode;
            ProductType = productType;
            ProductNameOID = productNameOID;
            ProductSeriesOID = productSeriesOID;
            SupportLink = supportLink;
            FaqLink = faqLink;
            ManualLink = manualLink;
            ImageLink = imageLink;
            DetectMethod = detectMethod;
            ProductBigSeriesOID = productBigSeriesOID;
            ProductAudience = productAudience;
            Identified = identified;
        }

        [DataMember(Name = "ProductName")]
        public string ProductName { get; set; }

        [DataMember(Name = "ProductNumber")]
        public string ProductNumber { get; set; }

        [DataMember(Name = "ProductLineCode")]
        public string ProductLineCode { get; set; }

        /// <summary>
        /// Nullable int, so a missing product type stays null instead of reading as 0.
        /// </summary>
        [DataMember(Name = "ProductType")]
        public int? ProductType { get; set; }

        [DataMember(Name = "ProductNameOID")]
        public string ProductNameOID { get; set; }

        [DataMember(Name = "ProductSeriesOID")]
        public string ProductSeriesOID { get; set; }

        [DataMember(Name = "SupportLink")]
        public string SupportLink { get; set; }

        [DataMember(Name = "FaqLink")]
        public string FaqLink { get; set; }

        [DataMember(Name = "ManualLink")]
        public string ManualLink { get; set; }

        [DataMember(Name = "ImageLink")]
        public string ImageLink { get; set; }

        [DataMember(Name = "DetectMethod")]
        public string DetectMethod { get; set; }

        [DataMember(Name = "ProductBigSeriesOID")]
        public string ProductBigSeriesOID { get; set; }

        [DataMember(Name = "ProductAudience")]
        public string ProductAudience { get; set; }

        /// <summary>
        /// Nullable, so "not reported" stays distinct from false.
        /// </summary>
        [DataMember(Name = "Identified")]
        public bool? Identified { get; set; }

    }

    [DataContract]
    public class Fault
    {
        public Fault() { }

        /// <summary>
        /// Every field, including the return code, is a string, so a numeric code travels as text.
        /// </summary>
        public Fault(string origin = null, string returnCode = null, string statusText = null, string debugMessage = null, string debugStackTrace = null)
        {
            Origin = origin;
            ReturnCode = returnCode;
            StatusText = statusText;
            DebugMessage = debugMessage;
            DebugStackTrace = debugStackTrace;
        }

        [DataMember(Name = "Origin")]
        public string Origin { get; set; }

        [DataMember(Name = "ReturnCode")]
        public string ReturnCode { get; set; }

        [DataMember(Name = "StatusText")]
        public string StatusText { get; set; }

        [DataMember(Name = "DebugMessage")]
        public string DebugMessage { get; set; }

        [DataMember(Name = "DebugStackTrace")]
        public string DebugStackTrace { get; set; }
    }
}
