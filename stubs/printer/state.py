# Stand-in printer, shared state: what the plain local replacement for a networked printer
# (stubs/printer/printer.py) keeps and answers from. The SNMP side (printer.py) and the web side
# (web.py) both read and write it; it is an object whose fields are reached as attributes or as
# items (state.model or state["model"]). The MIB values sit in state.mib by OID, with the OIDs
# of 001's MibUtil table, so a value that is set by SNMP or the web API is read back by both.
import threading
import time

# OIDs (MibUtil table) of the values that have a name of their own here.
SYS_DESCR = "1.3.6.1.2.1.1.1.0"
SYS_OBJECT_ID = "1.3.6.1.2.1.1.2.0"
SYS_UPTIME = "1.3.6.1.2.1.1.3.0"
SYS_CONTACT = "1.3.6.1.2.1.1.4.0"
SYS_NAME = "1.3.6.1.2.1.1.5.0"
SYS_LOCATION = "1.3.6.1.2.1.1.6.0"
MAC = "1.3.6.1.2.1.2.2.1.6.1"
MODEL = "1.3.6.1.2.1.25.3.2.1.3.1"
SERIAL = "1.3.6.1.2.1.43.5.1.1.17.1"
LOCALIZATION = "1.3.6.1.2.1.43.5.1.1.2.1"
CHARSET = "1.3.6.1.2.1.43.7.1.1.4.1.1"
PAGE_COUNT = "1.3.6.1.2.1.43.10.2.1.4.1.1"
SUPPLIES = "1.3.6.1.2.1.43.11.1.1"
COLORANT = "1.3.6.1.2.1.43.12.1.1.4.1"
PANEL = "1.3.6.1.2.1.43.16.5.1.2.1.1"
IP = "1.3.6.1.4.1.1240.2.3.4.5.2.3.0"
SUBNET = "1.3.6.1.4.1.1240.2.3.4.5.2.4.0"
GATEWAY = "1.3.6.1.4.1.1240.2.3.4.5.2.5.0"
BOOT_METHOD = "1.3.6.1.4.1.1240.2.3.4.5.2.6.0"
USTATUS = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.6.0"
FIRMWARE = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.17.0"
# The maker's maintenance object: records of id, flag, length, value; id 129 is the black
# toner/ink life in percent (LogMibParser.GetTonerInkLife).
MAINTENANCE = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.8.0"
ENGINE_ID = "1.3.6.1.6.3.10.2.1.1.0"
BUSY = "1.3.6.1.4.1.11.2.3.9.1.1.2.14.0"  # 0: idle (SnmpApplication.IsDeviceBusyAsync)
PORT9100 = "1.3.6.1.4.1.2435.2.4.3.2435.5.900.150.0"  # 1: raw port 9100 enabled
# What the deploy engine's device search (DeviceSearcher.CreateNetworkDevice) reads as well.
FIRMWARE_INFO = "1.3.6.1.4.1.1240.2.3.4.6.5.0"
JSON_SCHEMA = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.3.3.0"  # setting file schema version
WEB_API = "1.3.6.1.4.1.2435.2.4.3.2435.5.39.1.0"  # 1: the web API's data control is offered
RTC = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.1.7.0"  # 1: has a clock
# The web API's capability flags (DiscoverAzure reads them into PhoenixCapabilityString): records of
# id, length, value (1: enabled), for what web.py serves: 1 device info, 5 PJL, 6 firmware, 8 dpk
# settings, 10 cloud registration, 11 MIB set, 12 certificate info, 13 initial password, 14 CSR,
# 15 self-signed certificate, 16 certificate install, 17 device certificate export.
PHOENIX_CAPABILITY = "1.3.6.1.4.1.2435.2.4.3.2435.5.900.151.0"

# Value types other than INTEGER (int) and OCTET STRING (str or bytes), by their BER tag.
OBJECT_ID, IP_ADDRESS, COUNTER, GAUGE, TIMETICKS = 0x06, 0x40, 0x41, 0x42, 0x43

# Objects an SNMP set may not change.
READ_ONLY = {SYS_DESCR, SYS_OBJECT_ID, SYS_UPTIME, MAC, MODEL, SERIAL, PAGE_COUNT, ENGINE_ID}

NAMED = {"model": MODEL, "serial": SERIAL, "node_name": SYS_NAME, "location": SYS_LOCATION,
         "contact": SYS_CONTACT, "status": PANEL, "ustatus": USTATUS, "page_count": PAGE_COUNT,
         "ip": IP, "firmware": FIRMWARE}


class State:
    """The printer's state. Named fields (model, serial, node_name, status, page_count, mac...)
    are views of their MIB values; other fields are plain attributes."""

    def __init__(self, host="127.0.0.1", model="Brother MFC-STANDIN", serial="E00000001",
                 mac="00:80:77:00:00:01"):
        object.__setattr__(self, "lock", threading.RLock())
        object.__setattr__(self, "mib", {})
        object.__setattr__(self, "types", {})
        self.read_community = "public"
        self.write_community = "internal"
        self.started = time.time()
        m = self.mib
        m[SYS_DESCR] = "Stand-in printer " + model
        self.set(SYS_OBJECT_ID, "1.3.6.1.4.1.2435.2.3.9.1", OBJECT_ID)
        self.set(SYS_UPTIME, 0, TIMETICKS)
        m[SYS_CONTACT] = ""
        m[SYS_NAME] = "BRN" + mac.replace(":", "")[-6:]
        m[SYS_LOCATION] = ""
        m[MODEL] = model
        m[SERIAL] = serial
        self.mac = mac
        m[LOCALIZATION] = 1
        m[CHARSET] = 106  # UTF-8
        self.set(PAGE_COUNT, 1234, COUNTER)
        # one supply, black toner: type, description, unit (percent), max capacity, level
        level = 80
        for column, value in ((5, 3), (6, "Black Toner"), (7, 19), (8, 100), (9, level)):
            m["%s.%d.1.1" % (SUPPLIES, column)] = value
        m[MAINTENANCE] = bytes((129, 0, 1, level))
        m[COLORANT] = "black"
        m[PANEL] = "Ready"
        self.set(IP, host, IP_ADDRESS)
        self.set(SUBNET, "255.0.0.0", IP_ADDRESS)
        self.set(GATEWAY, "0.0.0.0", IP_ADDRESS)
        m[BOOT_METHOD] = 1
        m[USTATUS] = "10001"
        m[FIRMWARE] = "1.00"
        m[BUSY] = 0
        m[PORT9100] = 1
        m[FIRMWARE_INFO] = "1.00"
        m[JSON_SCHEMA] = 1
        m[WEB_API] = 1
        m[RTC] = 1
        m[PHOENIX_CAPABILITY] = bytes(b for i in (1, 5, 6, 8, 10, 11, 12, 13, 14, 15, 16, 17) for b in (i, 1, 1))
        m[ENGINE_ID] = bytes.fromhex("8000086303" + mac.replace(":", ""))

    def set(self, oid, value, tag=None):
        with self.lock:
            self.mib[oid] = value
            if tag is None:
                self.types.pop(oid, None)
            else:
                self.types[oid] = tag

    def get(self, oid):
        """(tag, value) of an OID, or None. Untyped ints are INTEGER, the rest OCTET STRING."""
        with self.lock:
            if oid == SYS_UPTIME:
                self.mib[oid] = int((time.time() - self.started) * 100)
            if oid not in self.mib:
                return None
            value = self.mib[oid]
            tag = self.types.get(oid, 0x02 if isinstance(value, int) else 0x04)
            return tag, value

    @property
    def mac(self):
        return ":".join("%02X" % b for b in self.mib[MAC])

    @mac.setter
    def mac(self, value):
        self.mib[MAC] = bytes.fromhex(value.replace(":", "").replace("-", ""))

    def __getattr__(self, name):
        if name in NAMED:
            return self.mib.get(NAMED[name])
        raise AttributeError(name)

    def __setattr__(self, name, value):
        if name in NAMED:
            with self.lock:
                self.mib[NAMED[name]] = value
        else:
            object.__setattr__(self, name, value)

    def __getitem__(self, name):
        return getattr(self, name)

    def __setitem__(self, name, value):
        setattr(self, name, value)

    def __contains__(self, name):
        return hasattr(self, name)
