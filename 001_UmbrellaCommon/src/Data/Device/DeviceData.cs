using Umbrella.Common.Data.Phoenix;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;

namespace Umbrella.Common.Data.Device
{
    /// <summary>
    ///  Class for device data.
    /// </summary>
    [System.Serializable]
    [Table("Device")]
    public class DeviceData : IEquatable<DeviceData>
    {
        /// <summary>
        /// Gets or Sets device's machine id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeTextPrimaryKey)]
        public string MachineId
        {
            get
            {
                // Serial and model take priority: if either is non-empty, the key comes from them
                // alone, even when a MAC address is known. A record with only a model name and no
                // serial still takes this branch. Two such records with the same model pass
                // identical arguments here.
                if (Serial != string.Empty || ModelName != string.Empty)
                {
                    return DeviceDataUtil.MakeMachineId(Serial, ModelName);
                }
                else if (MacAddress != string.Empty && ApipaFlag==true)
                {
                    // The MAC address is used only when serial and model are both empty and
                    // ApipaFlag is exactly true. A null flag fails the == true test just as false
                    // does.
                    return DeviceDataUtil.MakeMachineId(MacAddress, string.Empty);
                }
                else
                {
                    // Every record with no serial, no model and no usable MAC passes the same two
                    // empty arguments, so all such records share one key and compare equal through
                    // Equals.
                    return DeviceDataUtil.MakeMachineId(string.Empty, string.Empty);
                }
            }
            // The setter discards every value, so whatever a loader assigns to the primary key is
            // ignored and the key is always recomputed from the current fields.
            set { }
        }


        // CommunicationType
        private CommunicationType _communicationType = CommunicationType.Unknown;

        /// <summary>
        /// Gets or Sets communication type.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public CommunicationType CommunicationType
        {
            // Defaults to Unknown until a communication type is assigned.
            get
            {
                return _communicationType;
            }

            set
            {
                _communicationType = value;
            }
        }

        // DeviceMaker
        private DeviceMaker _deviceMaker = DeviceMaker.Other;

        /// <summary>
        /// Gets or Sets device maker.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public DeviceMaker DeviceMaker
        {
            // Defaults to Other, which makes DisplayPanelString return OtherPanelString until the
            // maker is set.
            get
            {
                return _deviceMaker;
            }

            set
            {
                _deviceMaker = value;
            }
        }

        // ModelName
        private string _modelName = string.Empty;

        /// <summary>
        /// Gets or Sets device model name string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ModelName
        {
            get
            {
                return _modelName;
            }

            // Changing ModelName also changes MachineId and so the primary key.
            set
            {
                _modelName = value;
            }
        }

        // Serial
        private string _serial = string.Empty;

        /// <summary>
        /// Gets or Sets device serial string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Serial
        {
            get
            {
                return _serial;
            }

            // Changing Serial changes MachineId, which is the primary key, so the stored row no
            // longer matches this object's key.
            set
            {
                _serial = value;
            }
        }

        // Connected
        private bool _connected = false;

        /// <summary>
        /// Gets or Sets whether the device is connected.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool Connected
        {
            get
            {
                return _connected;
            }

            set
            {
                _connected = value;
            }
        }

        // ModelType
        private ModelType _modeltype = ModelType.Unknown;

        /// <summary>
        /// Gets or Sets model type.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public ModelType ModelType
        {
            // Defaults to Unknown until a model type is assigned.
            get
            {
                return _modeltype;
            }

            set
            {
                _modeltype = value;
            }
        }

        // Location
        private string _location = string.Empty;

        /// <summary>
        /// Gets or Sets device location string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Location
        {
            get
            {
                return _location;
            }

            set
            {
                _location = value;
            }
        }

        // Contact
        private string _contact = string.Empty;

        /// <summary>
        /// Gets or Sets device contact.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Contact
        {
            get
            {
                return _contact;
            }

            set
            {
                _contact = value;
            }
        }

        // AddDeviceDate
        private DateTimeOffset _addDeviceDate;

        /// <summary>
        /// Gets or Sets date when device is added.
        /// </summary>
        [NotMapped]
        public DateTimeOffset AddDeviceDate
        {
            // This date is not stored directly; it is persisted through AddDeviceDateString, whose
            // setter writes into it.
            get
            {
                return _addDeviceDate;
            }

            set
            {
                _addDeviceDate = value;
            }
        }

        /// <summary>
        /// Gets or Sets date when device is added by string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AddDeviceDateString
        {
            get
            {
                // This writes the invariant general format with the offset appended. Only whole
                // seconds survive, so a time of 13:05:07.250 is stored as 13:05:07 and reads back
                // without the 250 ms.
                return AddDeviceDate.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                DateTimeOffset result = DateTimeOffset.MinValue;

                // The written text always carries an offset, so it parses back to the same
                // instant. Null, empty or unparseable text leaves the date at MinValue rather than
                // throwing.
                if (!DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    // MinValue is also what an unset DateTimeOffset holds, so a missing date and
                    // an unreadable one look the same after loading.
                    result = DateTimeOffset.MinValue;
                }

                AddDeviceDate = result;
            }
        }

        // InitialDiscoveryDate
        private DateTimeOffset _initialDiscoveryDate;

        /// <summary>
        /// Gets or Sets date when device was discovered in the first time.
        /// </summary>
        [NotMapped]
        public DateTimeOffset InitialDiscoveryDate
        {
            get
            {
                return _initialDiscoveryDate;
            }

            set
            {
                _initialDiscoveryDate = value;
            }
        }

        /// <summary>
        /// Gets or Sets date when device was discovered in the first time.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string InitialDiscoveryDateString
        {
            get
            {
                // The text form uses the same invariant round trip as AddDeviceDateString, with
                // sub-second parts dropped.
                return InitialDiscoveryDate.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                DateTimeOffset result = DateTimeOffset.MinValue;

                // On a parse failure the date becomes MinValue, the same as an unset value.
                if (!DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    result = DateTimeOffset.MinValue;
                }

                InitialDiscoveryDate = result;
            }
        }

        // LastUpdateDate
        private DateTimeOffset _lastUpdateDate;

        /// <summary>
        /// Gets or Sets date when device was updated(this means data was changed) last.
        /// </summary>
        [NotMapped]
        public DateTimeOffset LastUpdateDate
        {
            get
            {
                return _lastUpdateDate;
            }

            set
            {
                _lastUpdateDate = value;
            }
        }

        /// <summary>
        /// Gets or Sets date when device was updated(this means data was changed) last by string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LastUpdateDateString
        {
            get
            {
                // The text form uses the same invariant round trip: seconds precision, with the
                // offset kept.
                return LastUpdateDate.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                DateTimeOffset result = DateTimeOffset.MinValue;

                // Unreadable or null text gives MinValue instead of an exception.
                if (!DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    result = DateTimeOffset.MinValue;
                }

                LastUpdateDate = result;
            }
        }

        // SendConnectionError
        private bool _sendConnectionError = false;

        /// <summary>
        /// Gets or Sets whether the device can be error notification target.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool SendConnectionError
        {
            get
            {
                return _sendConnectionError;
            }

            set
            {
                _sendConnectionError = value;
            }
        }

        // CharsetRfc
        private CharsetRfc3808 _charsetRfc = CharsetRfc3808.Utf8;

        /// <summary>
        /// Gets or Sets device character set.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public CharsetRfc3808 CharsetRfc
        {
            // Defaults to UTF8 until a charset is assigned.
            get
            {
                return _charsetRfc;
            }

            set
            {
                _charsetRfc = value;
            }
        }

        // UstatusCode
        private string _ustatusCode = string.Empty;

        /// <summary>
        /// Gets or sets U-Status Code.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string UstatusCode
        {
            get
            {
                return _ustatusCode;
            }

            set
            {
                _ustatusCode = value;
            }
        }

        // StatusString
        private string _statusString = string.Empty;

        /// <summary>
        /// Gets or sets device status.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string StatusString
        {
            get
            {
                return _statusString;
            }

            set
            {
                _statusString = value;
            }
        }

        // BrInfoMaintenanceHexString
        private string _brInfoMaintenanceHexString = string.Empty;

        /// <summary>
        /// Gets or sets extended snmp maintainance info in hex array in string format.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string BrInfoMaintenanceHexString
        {
            get
            {
                return _brInfoMaintenanceHexString;
            }

            set
            {
                _brInfoMaintenanceHexString = value;
            }
        }

        // BrInfoMaintenance2HexString
        private string _brInfoMaintenance2HexString = string.Empty;

        /// <summary>
        /// Gets or sets extended maintainance info 2 in hex array in string format.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string BrInfoMaintenance2HexString
        {
            get
            {
                return _brInfoMaintenance2HexString;
            }

            set
            {
                _brInfoMaintenance2HexString = value;
            }
        }

        // TonerInkLifeC
        private Nullable<int> _tonerInkLifeC = null;

        /// <summary>
        /// Gets or sets Toner/Ink life cyan.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> TonerInkLifeC
        {
            // The level starts as null, so a level never read stays distinct from a reading of 0.
            get
            {
                return _tonerInkLifeC;
            }

            set
            {
                _tonerInkLifeC = value;
            }
        }

        // TonerInkLifeM
        private Nullable<int> _tonerInkLifeM = null;

        /// <summary>
        /// Gets or sets Toner/Ink life magenta.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> TonerInkLifeM
        {
            get
            {
                return _tonerInkLifeM;
            }

            set
            {
                _tonerInkLifeM = value;
            }
        }

        // TonerInkLifeY
        private Nullable<int> _tonerInkLifeY = null;

        /// <summary>
        /// Gets or sets Toner/Ink life yellow.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> TonerInkLifeY
        {
            get
            {
                return _tonerInkLifeY;
            }

            set
            {
                _tonerInkLifeY = value;
            }
        }

        // TonerInkLifeK
        private Nullable<int> _tonerInkLifeK = null;

        /// <summary>
        /// Gets or sets Toner/Ink life Black.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> TonerInkLifeK
        {
            get
            {
                return _tonerInkLifeK;
            }

            set
            {
                _tonerInkLifeK = value;
            }
        }

        // CartridgeLifeC
        private Nullable<int> _cartridgeLifeC = null;

        /// <summary>
        /// Gets or sets Cartridge life cyan.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> CartridgeLifeC
        {
            // Null until assigned, which keeps "no reading" separate from 0.
            get
            {
                return _cartridgeLifeC;
            }

            set
            {
                _cartridgeLifeC = value;
            }
        }

        // CartridgeLifeM
        private Nullable<int> _cartridgeLifeM = null;

        /// <summary>
        /// Gets or sets Cartridge life magenta.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> CartridgeLifeM
        {
            get
            {
                return _cartridgeLifeM;
            }

            set
            {
                _cartridgeLifeM = value;
            }
        }

        // CartridgeLifeY
        private Nullable<int> _cartridgeLifeY = null;

        /// <summary>
        /// Gets or sets Cartridge life yellow.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> CartridgeLifeY
        {
            get
            {
                return _cartridgeLifeY;
            }

            set
            {
                _cartridgeLifeY = value;
            }
        }

        // CartridgeLifeK
        private Nullable<int> _cartridgeLifeK = null;

        /// <summary>
        /// Gets or sets Cartridge life Black.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> CartridgeLifeK
        {
            get
            {
                return _cartridgeLifeK;
            }

            set
            {
                _cartridgeLifeK = value;
            }
        }

        // SubTankLifeC
        private Nullable<int> _subTankLifeC = null;

        /// <summary>
        /// Gets or sets Ink life cyan.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> SubTankLifeC
        {
            // Null until assigned, which keeps "no reading" separate from 0.
            get
            {
                return _subTankLifeC;
            }

            set
            {
                _subTankLifeC = value;
            }
        }

        // SubTankLifeM
        private Nullable<int> _subTankLifeM = null;

        /// <summary>
        /// Gets or sets Ink life magenta.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> SubTankLifeM
        {
            get
            {
                return _subTankLifeM;
            }

            set
            {
                _subTankLifeM = value;
            }
        }

        // SubTankLifeY
        private Nullable<int> _subTankLifeY = null;

        /// <summary>
        /// Gets or sets Ink life yellow.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> SubTankLifeY
        {
            get
            {
                return _subTankLifeY;
            }

            set
            {
                _subTankLifeY = value;
            }
        }

        // SubTankLifeK
        private Nullable<int> _subTankLifeK = null;

        /// <summary>
        /// Gets or sets Ink life Black.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> SubTankLifeK
        {
            get
            {
                return _subTankLifeK;
            }

            set
            {
                _subTankLifeK = value;
            }
        }

        // BrInfoSupplyType
        private Nullable<int> _brInfoSupplyType = null;

        /// <summary>
        /// Gets or sets supply type value from brInfo snmp.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> BrInfoSupplyType
        {
            // Null until set, so "no supply type read" stays separate from 0.
            get
            {
                return _brInfoSupplyType;
            }

            set
            {
                _brInfoSupplyType = value;
            }
        }

        // CurrentLocalization
        private string _currentLocalization = string.Empty;

        /// <summary>
        /// Gets or sets display language.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CurrentLocalization
        {
            get
            {
                return _currentLocalization;
            }

            set
            {
                _currentLocalization = value;
            }
        }

        // LocationHex
        private string _locationHex = string.Empty;

        /// <summary>
        /// Gets or sets location information(always hex with period).
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LocationHex
        {
            // The value is stored as given; no hex or period format is checked here.
            get
            {
                return _locationHex;
            }

            set
            {
                _locationHex = value;
            }
        }

        // ContactHex
        private string _contactHex = string.Empty;

        /// <summary>
        /// Gets or sets contact information(always hex with period).
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ContactHex
        {
            // The value is stored as given; no format is checked here.
            get
            {
                return _contactHex;
            }

            set
            {
                _contactHex = value;
            }
        }

        // DeviceStatusColor
        private DeviceStatusColor _deviceStatusColor = DeviceStatusColor.NoColor;

        /// <summary>
        /// Gets or sets device status color.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public DeviceStatusColor DeviceStatusColor
        {
            // Defaults to Grey until a status color is assigned.
            get
            {
                return _deviceStatusColor;
            }

            set
            {
                _deviceStatusColor = value;
            }
        }

        // Ip
        private string _ip = string.Empty;

        /// <summary>
        /// Gets or sets Ip address.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Ip
        {
            get
            {
                return _ip;
            }

            set
            {
                _ip = value;
            }
        }

        // MacAddress
        private string _macAddress = string.Empty;

        /// <summary>
        /// Gets or sets Mac Address.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MacAddress
        {
            get
            {
                return _macAddress;
            }

            // MacAddress feeds MachineId only when serial and model are empty and ApipaFlag is
            // true. Otherwise changing it leaves the key unchanged.
            set
            {
                _macAddress = value;
            }
        }

        // NodeName
        private string _nodeName = string.Empty;

        /// <summary>
        /// Gets or sets node name.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string NodeName
        {
            get
            {
                return _nodeName;
            }

            set
            {
                _nodeName = value;
            }
        }

        // DisplayPanelString
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DisplayPanelString
        {
            // This value is derived on every read and has no setter, so it always follows the
            // current DeviceMaker and the two panel strings.
            get
            {

                // Only DeviceMaker.Brother selects PanelString. Every other maker, including the
                // default Other, gets OtherPanelString, so the result depends on the maker being
                // set before it is read.
                if (DeviceMaker == DeviceMaker.Brother)
                {
                    return PanelString;
                }
                else
                {
                    return OtherPanelString;
                }
            }
        }

        // PanelString
        private string _panelString = string.Empty;

        /// <summary>
        /// Gets or sets operation panel display string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PanelString
        {
            get
            {
                return _panelString;
            }

            set
            {
                _panelString = value;
            }
        }

        // PanelStringHex
        private string _panelStringHex = string.Empty;

        /// <summary>
        /// Gets or sets panel string with hex expression.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PanelStringHex
        {
            get
            {
                return _panelStringHex;
            }

            set
            {
                _panelStringHex = value;
            }
        }

        // OtherPanelString
        private string _otherPanelString = string.Empty;

        /// <summary>
        /// Gets or sets Other vendor's panel string.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string OtherPanelString
        {
            get
            {
                return _otherPanelString;
            }

            set
            {
                _otherPanelString = value;
            }
        }

        // VendorId
        private string _vendorId = string.Empty;

        /// <summary>
        /// Gets or sets USB Vendor Id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string VendorId
        {
            get
            {
                return _vendorId;
            }

            set
            {
                _vendorId = value;
            }
        }

        // ProductId
        private string _productId = string.Empty;

        /// <summary>
        /// Gets or sets USB Product Id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProductId
        {
            get
            {
                return _productId;
            }

            set
            {
                _productId = value;
            }
        }

        // SchemaVersion
        private Nullable<int> _schemaVersion = null;

        /// <summary>
        /// Gets or sets Schema version.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> SchemaVersion
        {
            // Null until set, so a missing schema version is not read as 0.
            get
            {
                return _schemaVersion;
            }

            set
            {
                _schemaVersion = value;
            }
        }

        // MainFirmwareVersion
        private string _mainFirmwareVersion = string.Empty;

        /// <summary>
        /// Gets or sets Main firmware version.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MainFirmwareVersion
        {
            get
            {
                return _mainFirmwareVersion;
            }

            set
            {
                _mainFirmwareVersion = value;
            }
        }

        // SubFirmwareVersion
        private string _subFirmwareVersion = string.Empty;

        /// <summary>
        /// Gets or sets Sub firmware version.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SubFirmwareVersion
        {
            get
            {
                return _subFirmwareVersion;
            }

            set
            {
                _subFirmwareVersion = value;
            }
        }

        // TotalPageCount
        private Nullable<int> _totalPageCount = null;

        /// <summary>
        /// Gets or sets Total page count.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> TotalPageCount
        {
            // Null until assigned, so a missing counter is not confused with zero pages.
            get
            {
                return _totalPageCount;
            }

            set
            {
                _totalPageCount = value;
            }
        }

        // ColorPageCount
        private Nullable<int> _colorPageCount = null;

        /// <summary>
        /// Gets or sets Color page count.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> ColorPageCount
        {
            get
            {
                return _colorPageCount;
            }

            set
            {
                _colorPageCount = value;
            }
        }

        // MonochromePageCount
        private Nullable<int> _monochromePageCount = null;

        /// <summary>
        /// Gets or sets Monochrome page count.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> MonochromePageCount
        {
            get
            {
                return _monochromePageCount;
            }

            set
            {
                _monochromePageCount = value;
            }
        }

        // CryptPjlSupport
        private bool _cryptPjlSupport = false;

        /// <summary>
        /// Gets or sets if device supports encrypted pjl.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool CryptPjlSupport
        {
            get
            {
                return _cryptPjlSupport;
            }

            set
            {
                _cryptPjlSupport = value;
            }
        }

        // LightSolutionSupport
        private bool _lightSolutionSupport = false;

        /// <summary>
        /// Gets or sets phiscal project(light solution) support.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool LightSolutionSupport
        {
            get
            {
                return _lightSolutionSupport;
            }

            set
            {
                _lightSolutionSupport = value;
            }
        }

        // ActivatedFunctions
        private string _activatedFunctions = string.Empty;

        /// <summary>
        /// Gets or sets activated custom uis.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ActivatedFunctions
        {
            get
            {
                return _activatedFunctions;
            }

            set
            {
                _activatedFunctions = value;
            }
        }


        // Solution Switch HexString
        private string _solutionSwitchHexString = string.Empty;

        /// <summary>
        /// Gets or sets phiscal project(light solution) switch hex.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SolutionSwitchHexString
        {
            get
            {
                return _solutionSwitchHexString;
            }

            set
            {
                _solutionSwitchHexString = value;
            }
        }

        // LightSolutionNeedRecovery
        private bool _lightSolutionNeedRecovery = false;

        /// <summary>
        /// Gets or sets whether need to recover phiscal project(light solution).
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool LightSolutionNeedRecovery
        {
            get
            {
                return _lightSolutionNeedRecovery;
            }

            set
            {
                _lightSolutionNeedRecovery = value;
            }
        }

        // ActivatedFunctionsUpdated
        private bool _activatedFunctionsUpdated = false;

        /// <summary>
        /// Gets or sets whether activated functions updated.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool ActivatedFunctionsUpdated
        {
            get
            {
                return _activatedFunctionsUpdated;
            }

            set
            {
                _activatedFunctionsUpdated = value;
            }
        }

        // CustomUiSupport
        private bool _customUiSupport = false;

        /// <summary>
        /// Gets or sets Device Custom Ui Support.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool CustomUiSupport
        {
            get
            {
                return _customUiSupport;
            }

            set
            {
                _customUiSupport = value;
            }
        }

        // CustomUiLockState
        private Nullable<int> _customUiLockState = null;

        /// <summary>
        /// Gets or sets custom ui lockstate.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> CustomUiLockState
        {
            // Null until set, so a missing lock state is not read as 0.
            get
            {
                return _customUiLockState;
            }

            set
            {
                _customUiLockState = value;
            }
        }

        // CustomUiVersion
        private string _customUiVersion = string.Empty;

        /// <summary>
        /// Gets or sets custom ui version.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CustomUiVersion
        {
            get
            {
                return _customUiVersion;
            }

            set
            {
                _customUiVersion = value;
            }
        }

        // ApipaFlag
        private Nullable<bool> _apipaFlag = null;

        /// <summary>
        /// Gets or sets APIPA address flag.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public Nullable<bool> ApipaFlag
        {
            // Only true lets MachineId fall back to the MAC address. Null (the default) and false
            // both skip that branch.
            get
            {
                return _apipaFlag;
            }

            set
            {
                _apipaFlag = value;
            }
        }

        // SubnetMask
        private string _subnetMask = string.Empty;

        /// <summary>
        /// Gets or sets subnet mask.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SubnetMask
        {
            get
            {
                return _subnetMask;
            }

            set
            {
                _subnetMask = value;
            }
        }

        // Gateway
        private string _gateway = string.Empty;

        /// <summary>
        /// Gets or sets gateway.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Gateway
        {
            get
            {
                return _gateway;
            }

            set
            {
                _gateway = value;
            }
        }

        // BootMethod
        private BootMethod _bootMethod = BootMethod.Unknown;

        /// <summary>
        ///  Gets or sets BootMethod.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public BootMethod BootMethod
        {
            // Defaults to Unknown until a boot method is assigned.
            get
            {
                return _bootMethod;
            }

            set
            {
                _bootMethod = value;
            }
        }

        // IsPasswordLock
        private bool _isPasswordLock = false;

        /// <summary>
        /// Gets or sets whether device has admin password.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsPasswordLock
        {
            get
            {
                return _isPasswordLock;
            }

            set
            {
                _isPasswordLock = value;
            }
        }

        // PasswordMinLength
        private int _passwordMinLength = 0;

        /// <summary>
        /// Gets or sets admin password minimum length.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int PasswordMinLength
        {
            // This is a plain int starting at 0, so no minimum reads as 0, not null.
            get
            {
                return _passwordMinLength;
            }

            set
            {
                _passwordMinLength = value;
            }
        }

        // DevicePassword
        private string _devicePassword = string.Empty;

        /// <summary>
        /// Gets or sets device password.
        /// </summary>
        [NotMapped]
        public string DevicePassword
        {
            // This is marked NotMapped and, unlike the dates, has no text counterpart with a Db
            // attribute.
            get
            {
                return _devicePassword;
            }

            set
            {
                _devicePassword = value;
            }
        }

        //NewFirmwareIsAvailableFlag
        private Nullable<bool> _newFirmwareIsAvailableFlag = false;

        /// <summary>
        /// Is new firmware avaiable update flag
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public Nullable<bool> NewFirmwareIsAvailableFlag
        {
            // Unlike most nullable flags here, this one starts as false rather than null, so "not
            // yet checked" and "no update" cannot be told apart.
            get
            {
                return _newFirmwareIsAvailableFlag;
            }
            set
            {
                _newFirmwareIsAvailableFlag = value;
            }
        }



        // LastUpdateFirmwareUpdateCheckDate
        private DateTimeOffset _lastUpdateFirmwareUpdateCheckDate;

        /// <summary>
        /// Gets or Sets date when firmware upate was checked
        /// </summary>
        [NotMapped]
        public DateTimeOffset LastUpdateFirmwareUpdateCheckDate
        {
            // This is persisted only through LastUpdateFirmwareUpdateCheckDateString.
            get
            {
                return _lastUpdateFirmwareUpdateCheckDate;
            }

            set
            {
                _lastUpdateFirmwareUpdateCheckDate = value;
            }
        }

        /// <summary>
        /// Gets or Sets date when firmware upate was checked
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LastUpdateFirmwareUpdateCheckDateString
        {
            get
            {
                // The text form uses the same invariant round trip as the other date strings.
                return LastUpdateFirmwareUpdateCheckDate.ToString(CultureInfo.InvariantCulture);
            }

            set
            {
                DateTimeOffset result = DateTimeOffset.MinValue;

                // A failed parse leaves MinValue, so a check date that was never recorded and one
                // that cannot be read both appear as MinValue.
                if (!DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                {
                    result = DateTimeOffset.MinValue;
                }

                LastUpdateFirmwareUpdateCheckDate = result;
            }
        }

        // BrEwsSslPortEnable
        private Nullable<int> _brEwsSslPortEnable = null;

        /// <summary>
        /// Gets or Sets brEwsSslPortEnable
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> BrEwsSslPortEnable
        {
            // Null until set, so "not read" stays separate from 0.
            get
            {
                return _brEwsSslPortEnable;
            }

            set
            {
                _brEwsSslPortEnable = value;
            }
        }

        // BrEwsRegularPortEnable
        private Nullable<int> _brEwsRegularPortEnable = null;

        /// <summary>
        /// Gets or Sets brEwsRegularPortEnable
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> BrEwsRegularPortEnable
        {
            get
            {
                return _brEwsRegularPortEnable;
            }

            set
            {
                _brEwsRegularPortEnable = value;
            }
        }

        // PsPortHttpExtensions
        private Nullable<int> _psPortHttpExtensions = null;

        /// <summary>
        /// Gets or Sets Print Server HTTP Extensions
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public Nullable<int> PsPortHttpExtensions
        {
            get
            {
                return _psPortHttpExtensions;
            }

            set
            {
                _psPortHttpExtensions = value;
            }
        }

        //SnmpV1V3Flag
        private Nullable<bool> _snmpV1V3Flag = null;

        /// <summary>
        /// Gets or Sets using snmp protocol V1-V3 flag.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public Nullable<bool> SnmpV1V3Flag
        {
            // Null until set, so "not determined" stays separate from false.
            get
            {
                return _snmpV1V3Flag;
            }

            set
            {
                _snmpV1V3Flag = value;
            }
        }

        //DeviceMasterSettingsProfileString
        private string _deviceMasterSettingsProfileString = string.Empty;

        /// <summary>
        /// Gets or sets device master setting profile id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceMasterSettingsProfileString
        {
            get
            {
                return _deviceMasterSettingsProfileString;
            }
            set
            {
                _deviceMasterSettingsProfileString = value;
            }
        }

        /// <summary>
        /// This is an auto-property stored as text and starts empty, never null, unless a caller
        /// assigns null.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceMasterSettingsProfileId { get; set; } = string.Empty;

        /// <summary>
        /// Starts empty; the value is stored as given, with no format check.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SupplyCartridgeNumberC { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SupplyCartridgeNumberM { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SupplyCartridgeNumberY { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SupplyCartridgeNumberK { get; set; } = string.Empty;

        /// <summary>
        /// This is a public field, so callers can replace it or set it to null. The string property
        /// treats null as no profiles.
        /// </summary>
        [NotMapped]
        public List<string> DeviceLogProfiles = new List<string>();
        /// <summary>
        /// The backing field is rewritten by every get, so it mirrors the list rather than holding
        /// independent state.
        /// </summary>
        private string _deviceLogProfilesString = string.Empty;
        /// <summary>
        /// Gets or sets device log profiles.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceLogProfilesString
        {
            // The list is the source of truth here: each read rebuilds the backing field from
            // DeviceLogProfiles, so a value given to the setter is never returned as given.
            get
            {
                // Entries are joined with '='. For example, a list holding "a" and "b" becomes
                // "a=b". A null list is written as an empty string.
                _deviceLogProfilesString = DeviceLogProfiles == null ? string.Empty : string.Join("=", DeviceLogProfiles);
                return _deviceLogProfilesString;
            }
            set
            {
                // This value is kept only until the next read, which overwrites it from
                // DeviceLogProfiles.
                _deviceLogProfilesString = value;

                // Splitting on '=' and dropping empty pieces means that "a==b" and "=a=b=" both
                // load as the two entries "a" and "b". Empty text or null gives an empty list. A
                // profile name that contains '=' comes back as two entries, and an empty entry in
                // the list is lost on reload.
                DeviceLogProfiles = _deviceLogProfilesString != null ? _deviceLogProfilesString.Split('=').Where(x => !string.IsNullOrEmpty(x)).ToList() : new List<string>();
            }
        }

        /// <summary>
        /// This starts at 0 when no log id has been assigned.
        /// </summary>
        private int _deviceLogId = 0;
        /// <summary>
        /// Gets or sets device log id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int DeviceLogId
        {
            get
            {
                return _deviceLogId;
            }
            set
            {
                _deviceLogId = value;
            }
        }

        /// <summary>
        /// This is a public field that may be replaced or set to null. NotificationProfilesString
        /// rebuilds its text from it on each read.
        /// </summary>
        [NotMapped]
        public List<string> NotificationProfiles = new List<string>();
        /// <summary>
        /// The backing field is rewritten by every get from NotificationProfiles.
        /// </summary>
        private string _notificationProfilesString = string.Empty;
        /// <summary>
        /// Gets or sets notify profiles.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string NotificationProfilesString
        {
            get
            {
                // Same '=' join as DeviceLogProfilesString. A null list gives an empty string, and
                // the list always overrides the last assigned text.
                _notificationProfilesString = NotificationProfiles == null ? string.Empty : string.Join("=", NotificationProfiles);
                return _notificationProfilesString;
            }
            set
            {
                // This value is kept only until the next read, which rebuilds it from
                // NotificationProfiles.
                _notificationProfilesString = value;

                // Same split rule: empty pieces are dropped, so "x==y" loads as "x" and "y", and
                // null or empty text gives an empty list.
                NotificationProfiles = _notificationProfilesString != null ? _notificationProfilesString.Split('=').Where(x => !string.IsNullOrEmpty(x)).ToList() : new List<string>();
            }
        }

        // UseNodeName
        private Nullable<bool> _useNodeName = null;
        /// <summary>
        /// Gets or Sets Nodename as device name flag
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public Nullable<bool> UseNodeName
        {
            // Null until set, so "no choice made" stays separate from false.
            get
            {
                return _useNodeName;
            }

            set
            {
                _useNodeName = value;
            }
        }

        // BrotherOnlineSupport
        private Nullable<bool> _brotherOnlineSupport = null;
        /// <summary>
        /// Gets or Sets whether the online service is supported.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public Nullable<bool> BrotherOnlineSupport
        {
            // Null until set, so "not determined" stays separate from false.
            get
            {
                return _brotherOnlineSupport;
            }

            set
            {
                _brotherOnlineSupport = value;
            }
        }


        // BrotherOnlineRegistrationStatus
        private BrotherOnlineRegistrationStatus _brotherOnlineRegistrationStatus = BrotherOnlineRegistrationStatus.Initializing;
        /// <summary>
        /// Gets or Sets the online service registration status.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public BrotherOnlineRegistrationStatus BrotherOnlineRegistrationStatus
        {
            // Defaults to Initializing until a registration status is assigned.
            get
            {
                return _brotherOnlineRegistrationStatus;
            }

            set
            {
                _brotherOnlineRegistrationStatus = value;
            }
        }


        // ConnectionType
        private ConnectionType _connectionType = ConnectionType.Network;

        /// <summary>
        /// Gets or sets connection type.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public ConnectionType ConnectionType
        {
            // Defaults to LAN, so a record that is never assigned a connection type is treated as
            // LAN.
            get
            {
                return _connectionType;
            }

            set
            {
                _connectionType = value;
            }
        }

        // EdgeClientId
        private string _edgeClientId = string.Empty;

        /// <summary>
        /// Gets or sets edge client id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string EdgeClientId
        {
            get
            {
                return _edgeClientId;
            }

            set
            {
                _edgeClientId = value;
            }
        }

        // EdgeClientName
        private string _edgeClientName = string.Empty;

        /// <summary>
        /// Gets or sets edge client name.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string EdgeClientName
        {
            get
            {
                return _edgeClientName;
            }

            set
            {
                _edgeClientName = value;
            }
        }

        // AzureProfile
        private string _azureProfile = string.Empty;

        /// <summary>
        /// Gets or sets azure profile.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AzureProfile
        {
            get
            {
                return _azureProfile;
            }

            set
            {
                _azureProfile = value;
            }
        }

        // AzureMasterId
        private string _azureMasterId = string.Empty;

        /// <summary>
        /// Gets or sets azure master id.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AzureMasterId
        {
            get
            {
                return _azureMasterId;
            }

            set
            {
                _azureMasterId = value;
            }
        }

        // Compare DeviceData is equal
        public bool Equals(DeviceData other)
        {
            // Equality rests only on the derived MachineId, so two records with different status,
            // counters or addresses are equal when their serial and model match. If other is null,
            // the right side is null, and the result is true only when this MachineId is null too.
            return MachineId == other?.MachineId;
        }

        #region "Certificate and Light Solution (the service)"

        /// <summary>Whether a certificate on the device needs updating.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool NeedUpdateCertificateFlag { get; set; }

        /// <summary>The certificates that need updating, stored as JSON text.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        [Newtonsoft.Json.JsonIgnore]
        public string CertificateUpdatesListString
        {
            get { return Umbrella.Common.Util.JsonUtil.Serialize(CertificateUpdatesList); }
            set { CertificateUpdatesList = string.IsNullOrEmpty(value) ? null : Umbrella.Common.Util.JsonUtil.Deserialize<List<Deploy.CertificationData>>(value); }
        }

        [NotMapped]
        public List<Deploy.CertificationData> CertificateUpdatesList { get; set; }

        /// <summary>The temporary id and command ids a Light Solution activation got for the device (not stored).</summary>
        [NotMapped]
        public string LightSolutionTempId { get; set; } = string.Empty;

        [NotMapped]
        public List<string> LightSolutionCommandIdList { get; set; } = new List<string>();

        #endregion

        #region "SuppliesURL"

        // SupplyUrlExits
        private Nullable<bool> _supplyUrlExists = false;

        /// <summary>
        /// Gets or sets whether supply url exists.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public Nullable<bool> SupplyUrlExits
        {
            // This starts as false, not null, so an unknown state reads the same as "no supply
            // URL".
            get
            {
                return _supplyUrlExists;
            }

            set
            {
                _supplyUrlExists = value;
            }
        }



        #endregion

        #region "PCRegionLanguage"

        // PCRegionLanguage
        private string _pcRegionLanguage = string.Empty;

        /// <summary>
        /// Gets or sets PC region language.
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PcRegionLanguage
        {
            get
            {
                return _pcRegionLanguage;
            }

            set
            {
                _pcRegionLanguage = value;
            }
        }

        #endregion

        #region "Edge client, certificates and transferred files"

        /// <summary>The model name prefix of devices made for other brands (ODM).</summary>
        public const string OdmDevicePrefix = "ODM";

        /// <summary>The Azure profiles the device is assigned to; AzureProfilesString keeps them.</summary>
        [NotMapped]
        public List<string> AzureProfiles = new List<string>();

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string AzureProfilesString
        {
            get => AzureProfiles == null ? string.Empty : string.Join("=", AzureProfiles);
            set => AzureProfiles = value != null ? value.Split('=').Where(x => !string.IsNullOrEmpty(x)).ToList() : new List<string>();
        }

        /// <summary>The edge client that reaches the device.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ClientId { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeEnum)]
        public RegisterStatus RegisterStatus { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ManageCertificateProfileId { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ManageCertificateProfileString { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string LsActivationModelName { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceValidationId { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool IsSupportOdmTypeDeployment { get; set; }

        /// <summary>What the device's web API supports, read from PhoenixCapabilityString.</summary>
        [NotMapped]
        public PhoenixCapability PhoenixCapability { get; set; } = new PhoenixCapability();

        private string _phoenixCapabilityString = string.Empty;

        /// <summary>The capability flags as the device reports them (hex).</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string PhoenixCapabilityString
        {
            get => _phoenixCapabilityString;
            set
            {
                _phoenixCapabilityString = value;
                PhoenixCapability = string.IsNullOrEmpty(value) ? new PhoenixCapability() : new PhoenixCapability(value);
            }
        }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TemplateFilesCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string TemplateFilesString { get; set; } = string.Empty;

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DatabaseFilesCount { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DatabaseFilesString { get; set; } = string.Empty;

        /// <summary>The ODM mass deployment version of a device that supports ODM-type deployment.</summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? OdmMassDeploymentVersion { get; set; }

        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DatabaseAvailableMemory { get; set; }

        #endregion
    }
}
