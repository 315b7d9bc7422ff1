/*
 * Runs an SNMP agent on a UDP socket that answers Get, GetNext, GetBulk and Set requests by
 * calling delegates the host supplies for the MIB data. The host sets GetFunc, GetNextFunc and
 * SetFunc, and optionally RcvFunc, then calls AsyncStart. AsyncStart binds the socket, loads the
 * SNMPv3 settings into the shared SnmpBase instance and arms BeginReceive. Each datagram goes
 * through ReceiveCallback: Decode fills _snmp, the packet is checked by community or by V3Check,
 * an action method rewrites the varbinds in _snmp, SnmpSendInit prepares the header and Send
 * encodes the reply. All per-request state lives in the one _snmp object, so ReceiveCallback runs
 * under _snmpAgentUdpLock and re-arms the receive in its finally block.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Umbrella.Common.Data.Snmp;

#endregion

namespace Umbrella.PF.Protocol.Snmp
{
  public class SnmpAgent : IDisposable
  {
    /// <summary>
    /// Returns the value for an exact OID, or null when the OID is absent. GetAction turns null
    /// into an error status or into a NoSuchObject or NoSuchInstance marker, depending on the
    /// version.
    /// </summary>
    public delegate OidData Get(string id, string oid, string ip, string mac);


    /// <summary>
    /// Returns the OID that follows the given one, with its value. Null or an exception is treated
    /// as the end of the MIB view.
    /// </summary>
    public delegate OidData GetNext(string id, string oid, string ip, string mac);


    /// <summary>
    /// Called after each accepted request with the sender address, the received operation, the
    /// final error status and the OIDs as they arrived in the request.
    /// </summary>
    public delegate int Rcv(string ip, int type, int errorStatus, List<string> oids);


    /// <summary>
    /// SetAction calls this twice per varbind: first with write false to check the value, then with
    /// write true to apply it. A return of 0 means success; any other value becomes the error
    /// status.
    /// </summary>
    public delegate int Set(string id, OidData data, string ip, bool write);

    /// <summary>
    /// Result of AsyncStart and ChangeSnmpConfig; NoError is the only success value.
    /// </summary>
    public enum SnmpAgentStartError
    {
      NoError,
      NoFunc,
      InvalidIpAddress,
      InvalidSnmpv3Setting,
      InvalidSnmpSetting
    }

    /// <summary>
    /// Online is the enum default, so a new agent answers requests as soon as AsyncStart arms the
    /// socket unless SetStatus is called first.
    /// </summary>
    public enum SnmpAgentStatus
    {
      Online,
      Offline
    }

    /// <summary>
    /// Sentinel value meaning the socket binds to every interface instead of to one address.
    /// </summary>
    private const string AllInteface = "ALL";

    /// <summary>
    /// Holds both the last decoded request and the response being built. It is rewritten for each
    /// datagram, and ReceiveCallback touches it only while holding _snmpAgentUdpLock.
    /// </summary>
    private readonly SnmpBase _snmp = new SnmpBase();
    private readonly object _snmpAgentUdpLock = new object();

    /// <summary>
    /// Measures engine time in whole seconds from the moment AsyncStart starts it. V3Check and the
    /// init methods read it, and they restart it when the seconds would exceed int.MaxValue.
    /// </summary>
    private readonly Stopwatch _sw = new Stopwatch();

    private UdpClient _snmpAgentUdp;
    private SnmpConfig _config;
    private string _mibDbId;

    /// <summary>
    /// AsyncStart refuses to start unless GetFunc, GetNextFunc and SetFunc are all set; RcvFunc may
    /// stay null.
    /// </summary>
    public Get GetFunc;
    public GetNext GetNextFunc;

    private SnmpAgentStatus _status;

    public Set SetFunc;

    public Rcv RcvFunc;

    /// <summary>
    /// These counters go into the Report PDUs that V3Check sends. Each is incremented before it is
    /// sent, so the first report of a kind carries 1.
    /// </summary>
    private int _usmStatsUnknownEngineIDs;

    private int _usmStatsNotInTimeWindows;

    private int _usmStatsWrongDigests;

    private int _usmStatsUnknownUserNames;

    private int _usmStatsUnsupportedSecLevels;

    /// <summary>
    /// Address the socket binds to and the ip passed to every delegate. AsyncStart replaces a host
    /// name here with its resolved IPv4 text.
    /// </summary>
    private string _srcIpAddress;

    /// <summary>
    /// Passed to the Get and GetNext delegates; it stays empty until SetMacAddress accepts a value.
    /// </summary>
    private string _srcMacAddress = string.Empty;


    /// <summary>
    /// Builds a configuration from the port and the two community strings only. When ip is "ALL",
    /// it is replaced by the first IPv4 address of the local host name, so the agent then binds to
    /// that single address. It stays "ALL" only if no IPv4 address is found.
    /// </summary>
    public SnmpAgent(string ip, string readCommunity, string writeCommunity, int port = 161)
    {
      _config = new SnmpConfig
      {
        WriteCommunity = writeCommunity,
        ReadCommunity = readCommunity,
        SnmpPort = port
      };

      _srcIpAddress = ip;
      if (_srcIpAddress != AllInteface)
      {
        return;
      }

      var firstOrDefault = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
      if (firstOrDefault != null)
      {
        _srcIpAddress = firstOrDefault.ToString();
      }
    }

    /// <summary>
    /// Handles the address the same way as the other constructor, but takes a full configuration
    /// that may enable SNMPv3.
    /// </summary>
    public SnmpAgent(string ip, SnmpConfig config)
    {
      _config = config;

      _srcIpAddress = _srcIpAddress = ip;

      if (_srcIpAddress != AllInteface)
      {
        return;
      }

      var firstOrDefault = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
      if (firstOrDefault != null)
      {
        _srcIpAddress = firstOrDefault.ToString();
      }
    }

    /// <summary>
    /// Takes the receive lock so the socket is not closed while a callback is decoding or replying.
    /// </summary>
    public void Dispose()
    {
      lock (_snmpAgentUdpLock)
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }
    }

    /// <summary>
    /// Only the managed socket is closed; the finalizer passes false and so does nothing.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (disposing)
      {
        _snmpAgentUdp?.Close();
      }
    }

    ~SnmpAgent()
    {
      Dispose(false);
    }

    /// <summary>
    /// Checks the delegates and the version flags, binds the socket, and for SNMPv3 copies the
    /// engine ID, protocols, names and keys into _snmp. Only then does it arm the first receive.
    /// Keys come either from passwords through V3Util.GenerateKeyedHash, or as raw bytes whose
    /// length must match the protocol. A bind failure on a specific address returns
    /// InvalidIpAddress.
    /// </summary>
    public SnmpAgentStartError AsyncStart()
    {
      if (GetFunc == null || GetNextFunc == null || SetFunc == null)
      {
        return SnmpAgentStartError.NoFunc;
      }

      if (!_config.Snmpv1Enable && !_config.Snmpv3Enable)
      {
        return SnmpAgentStartError.InvalidSnmpSetting;
      }

      if (_srcIpAddress == AllInteface)
      {
        _snmpAgentUdp = new UdpClient(_config.SnmpPort);
      }

      else
      {
        // A non-numeric address is resolved by DNS and its first IPv4 entry is kept as text, so
        // the rebind in ReceiveCallback can parse it later.
        if (!IPAddress.TryParse(_srcIpAddress, out var address))
        {
          address = Dns.GetHostEntry(_srcIpAddress).AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
          if (address == null)
          {
            return SnmpAgentStartError.InvalidIpAddress;
          }

          _srcIpAddress = address.ToString();
        }

        try
        {
          var ipEndPoint = new IPEndPoint(address, _config.SnmpPort);
          _snmpAgentUdp = new UdpClient(ipEndPoint);
        }
        catch (Exception)
        {
          return SnmpAgentStartError.InvalidIpAddress;
        }
      }

      if (_config.Snmpv3Enable)
      {
        // Engine time counts from this point, so a freshly started agent reports a time near 0.
        _sw.Start();

        _snmp.V3AuthEngineId = new byte[_config.EngineId.Length];
        Buffer.BlockCopy(_config.EngineId, 0, _snmp.V3AuthEngineId, 0, _config.EngineId.Length);
        _snmp.V3AuthProto = _config.V3AuthProto;
        _snmp.V3PrivacyProto = _config.V3PrivacyProto;
        _snmp.V3ContextName.SetString(_config.ContextName);
        _snmp.V3UserName.SetString(_config.UserName);

        if (_config.KeyType == SnmpConfig.SnmpV3KeyType.Password)
        {
          _snmp.V3AuthPassword = _config.AuthenticationPassword;
          _snmp.V3PrivacyPassword = _config.PrivacyPassword;

          if (V3Util.GenerateKeyedHash(_snmp) != 0)
          {
            return SnmpAgentStartError.InvalidSnmpv3Setting;
          }
        }
        else if (_config.KeyType == SnmpConfig.SnmpV3KeyType.Key)
        {
          // Protocol 1 needs a 16-byte key and protocol 2 a 20-byte key; any other protocol or
          // length is rejected. The same rule applies to the privacy key below. Each key is copied
          // into an existing array in _snmp, which must be at least that long.
          if (_config.V3AuthProto == 1 && _config.AuthenticationBinaryKey.Length == 16 || _config.V3AuthProto == 2 && _config.AuthenticationBinaryKey.Length == 20)
          {
            Buffer.BlockCopy(_config.AuthenticationBinaryKey, 0, _snmp.V3UsmAuthKey, 0, _config.AuthenticationBinaryKey.Length);
          }
          else
          {
            // A bad key also clears both version flags in the configuration.
            _config.Snmpv1Enable = _config.Snmpv3Enable = false;
            return SnmpAgentStartError.InvalidSnmpv3Setting;
          }

          if (_config.V3PrivacyProto == 1 && _config.PrivacyBinaryKey.Length == 16 || _config.V3PrivacyProto == 2 && _config.PrivacyBinaryKey.Length == 20)
          {
            Buffer.BlockCopy(_config.PrivacyBinaryKey, 0, _snmp.V3UsmPrivacyKey, 0, _config.PrivacyBinaryKey.Length);
          }
          else
          {
            _config.Snmpv1Enable = _config.Snmpv3Enable = false;
            return SnmpAgentStartError.InvalidSnmpv3Setting;
          }
        }
        else
        {
          return SnmpAgentStartError.InvalidSnmpv3Setting;
        }
      }

      // Starts the receive loop; from here on, each ReceiveCallback arms the next receive itself.
      _snmpAgentUdp.BeginReceive(ReceiveCallback, null);

      return SnmpAgentStartError.NoError;
    }

    /// <summary>
    /// Swaps the configuration at run time while forcing the status Offline, so packets arriving
    /// meanwhile are dropped; the finally block restores the previous status. A config without
    /// SNMPv3 is stored as is. Otherwise the v3 fields of _snmp are loaded the same way as in
    /// AsyncStart. Only _config and _snmp change: the bound socket keeps its address and port, and
    /// the stopwatch keeps running.
    /// </summary>
    public SnmpAgentStartError ChangeSnmpConfig(SnmpConfig config)
    {
      var statusFlag = _status;
      _status = SnmpAgentStatus.Offline;
      try
      {
        if (!config.Snmpv3Enable)
        {
          _config = config;
          return SnmpAgentStartError.NoError;
        }

        _snmp.V3AuthEngineId = new byte[config.EngineId.Length];
        Buffer.BlockCopy(config.EngineId, 0, _snmp.V3AuthEngineId, 0, config.EngineId.Length);
        _snmp.V3AuthProto = config.V3AuthProto;
        _snmp.V3PrivacyProto = config.V3PrivacyProto;
        _snmp.V3ContextName.SetString(config.ContextName);
        _snmp.V3UserName.SetString(config.UserName);

        switch (config.KeyType)
        {
          case SnmpConfig.SnmpV3KeyType.Password:
            _snmp.V3AuthPassword = config.AuthenticationPassword;
            _snmp.V3PrivacyPassword = config.PrivacyPassword;

            if (V3Util.GenerateKeyedHash(_snmp) != 0)
            {
              // On failure the new config is not stored, and the version flags of the current
              // _config are cleared. ReceiveCallback then drops every packet.
              _config.Snmpv1Enable = _config.Snmpv3Enable = false;
              return SnmpAgentStartError.InvalidSnmpv3Setting;
            }

            _config = config;
            return SnmpAgentStartError.NoError;
          case SnmpConfig.SnmpV3KeyType.Key:
            if (config.V3AuthProto == 1 && config.AuthenticationBinaryKey.Length == 16 || config.V3AuthProto == 2 && config.AuthenticationBinaryKey.Length == 20)
            {
              Buffer.BlockCopy(config.AuthenticationBinaryKey, 0, _snmp.V3UsmAuthKey, 0, config.AuthenticationBinaryKey.Length);
              Buffer.BlockCopy(config.PrivacyBinaryKey, 0, _snmp.V3UsmPrivacyKey, 0, config.PrivacyBinaryKey.Length);
            }
            else
            {
              _config.Snmpv1Enable = _config.Snmpv3Enable = false;
              return SnmpAgentStartError.InvalidSnmpv3Setting;
            }

            break;
          default:
            _config.Snmpv1Enable = _config.Snmpv3Enable = false;
            return SnmpAgentStartError.InvalidSnmpv3Setting;
        }

        _config = config;
        return SnmpAgentStartError.NoError;
      }
      finally
      {
        _status = statusFlag;
      }
    }


    /// <summary>
    /// Offline makes ReceiveCallback read and drop every packet while it still keeps re-arming the
    /// socket.
    /// </summary>
    public void SetStatus(SnmpAgentStatus status)
    {
      _status = status;
    }

    public void SetMibDbId(string id)
    {
      _mibDbId = id;
    }

    /// <summary>
    /// Returns the boot counter from the configuration. V3Init and V3ReportInit increment this
    /// counter when the engine-time stopwatch overflows.
    /// </summary>
    public int GetSnmpEngineBoots()
    {
      return _config.V3AuthEngineBoots;
    }

    /// <summary>
    /// Accepts only exactly 12 hex digits with no separators. Any other value is ignored and the
    /// previous one stays.
    /// </summary>
    public void SetMacAddress(string mac)
    {
      if (mac.Length != 12 || !Regex.Match(mac, "^[a-fA-F0-9]+$").Success)
      {
        return;
      }

      _srcMacAddress = mac;
    }

    /// <summary>
    /// Handles one datagram under the lock. It ends the receive, drops the packet if the agent is
    /// Offline or the datagram is empty, then decodes, authenticates, dispatches by PDU type,
    /// replies and notifies RcvFunc. Every exception is swallowed. The finally block re-arms
    /// BeginReceive; if that throws, the socket is closed and rebound to the same address and port
    /// before it tries again.
    /// </summary>
    private void ReceiveCallback(IAsyncResult ar)
    {
      lock (_snmpAgentUdpLock)
      {
        IPEndPoint remoteEp = null;

        try
        {
          var rcvBytes = _snmpAgentUdp.EndReceive(ar, ref remoteEp);
          // Clears the varbinds left from the previous request before anything else, since _snmp
          // is reused.
          _snmp.OidMessClear();

          if (_status != SnmpAgentStatus.Online)
          {
            return;
          }

          if (rcvBytes.Length == 0)
          {
            return;
          }

          int decRet;
          try
          {
            decRet = Decode(rcvBytes);

            // Version 0 or 1 with v1 enabled is checked by community: operation 3 must carry the
            // write community, and every other operation the read community. A mismatch drops the
            // packet without a reply. Anything else must be version 3 with v3 enabled and must
            // pass V3Check, which sends its own Report on failure. A failed decode that does not
            // reach V3Check is dropped silently.
            if (decRet == 0 && _config.Snmpv1Enable && _snmp.Ver is 0 or 1)
            {
              if (_snmp.RcvOperation == 3)
              {
                if (_snmp.RcvWriteCommunity.GetString() != _config.WriteCommunity)
                {
                  return;
                }
              }
              else
              {
                if (_snmp.RcvReadCommunity.GetString() != _config.ReadCommunity)
                {
                  return;
                }
              }
            }
            else if (!_config.Snmpv3Enable || _snmp.Ver != 3 || V3Check(remoteEp, decRet) != 0)
            {
              return;
            }
          }
          catch (Exception)
          {
            // A decode or check exception drops the packet; the finally block still re-arms the
            // receive.
            return;
          }

          // Captured before dispatch because GetBulkAction replaces the varbind list and the other
          // actions overwrite StrOid.
          var rcvOidList = _snmp.GetOidMessAll().Select(x => x.StrRetOid).ToList();

          switch (_snmp.RcvOperation)
          {
            case (int) SnmpBase.SnmpPduType.GetRequest:
              GetAction(0);
              SnmpSendInit();
              Send(remoteEp.Address.ToString(), remoteEp.Port);
              break;

            case (int) SnmpBase.SnmpPduType.SetRequest:
              SetAction();
              SnmpSendInit();
              Send(remoteEp.Address.ToString(), remoteEp.Port);
              break;

            case (int) SnmpBase.SnmpPduType.GetNextRequest:
              GetAction(1);
              SnmpSendInit();
              Send(remoteEp.Address.ToString(), remoteEp.Port);
              break;

            case (int) SnmpBase.SnmpPduType.GetBulk:
              // GetBulk is refused for version 0, with no reply and no RcvFunc call.
              if (_snmp.Ver == 0)
              {
                return;
              }

              GetBulkAction();
              SnmpSendInit();
              Send(remoteEp.Address.ToString(), remoteEp.Port);
              break;
          }

          // Also reached for PDU types the switch does not handle, which get no reply but are
          // still reported.
          RcvFunc?.Invoke(remoteEp.Address.ToString(), _snmp.RcvOperation, _snmp.ErrSts, rcvOidList);
        }
        catch (SocketException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception)
        {
        }
        finally
        {
          // The loop ends only when the UdpClient no longer has a Client socket. Otherwise it
          // re-arms after every packet, including dropped ones.
          if (_snmpAgentUdp.Client != null)
          {
            try
            {
              _snmpAgentUdp.BeginReceive(ReceiveCallback, null);
            }
            catch (Exception)
            {
              _snmpAgentUdp.Close();
              if (_srcIpAddress == AllInteface)
              {
                _snmpAgentUdp = new UdpClient(_config.SnmpPort);
              }
              else
              {
                var ipEndPoint = new IPEndPoint(IPAddress.Parse(_srcIpAddress), _config.SnmpPort);
                _snmpAgentUdp = new UdpClient(ipEndPoint);
              }

              _snmpAgentUdp.BeginReceive(ReceiveCallback, null);
            }
          }
        }
      }
    }

    /// <summary>
    /// Performs the Set in two phases. The first pass converts each varbind to an OidData, mirrors
    /// the received value into the response fields and asks SetFunc to check it with write false.
    /// The second pass applies every item with write true, but only if no check failed. The first
    /// failing varbind sets ErrSts and its 1-based ErrIdx; later failures leave both unchanged.
    /// </summary>
    private void SetAction()
    {
      var itemList = new List<OidData>();

      var idx = 1;
      foreach (var oidMess in _snmp.GetOidMessAll())
      {
        var oidItem = new OidData
        {
          Syntax = oidMess.RetSyntax,
          Oid = oidMess.StrRetOid,
          OstringByte = Array.Empty<byte>()
        };

        switch (oidItem.Syntax)
        {
          case (int) SnmpBase.SnmpSyntaxType.DisplayString:
          case (int) SnmpBase.SnmpSyntaxType.Opaque:
            oidItem.Ostring = oidMess.RetStr.GetString();
            oidItem.HexValue = string.Empty;
            oidItem.OstringByte = oidMess.RetStr.ToArray();
            oidMess.Str.SetString(oidItem.Ostring);
            break;

          case (int) SnmpBase.SnmpSyntaxType.IpAddress:
            // The IpAddress value is formatted as dotted decimal from the first four bytes of the
            // received octets.
            oidItem.Ostring =
              $"{oidMess.RetStr.ToArray()[0]}.{oidMess.RetStr.ToArray()[1]}.{oidMess.RetStr.ToArray()[2]}.{oidMess.RetStr.ToArray()[3]}";
            oidItem.HexValue = string.Empty;
            oidItem.OstringByte = oidMess.RetStr.ToArray();
            oidMess.Str.SetHex(oidMess.RetStr.GetHexString());
            break;

          case (int) SnmpBase.SnmpSyntaxType.Oid:
            oidItem.Ostring = oidMess.StrRetDoid;
            oidMess.StrDoid = oidMess.StrRetDoid;
            break;

          default:
            oidItem.IntValue = oidMess.RetIntVal;
            oidMess.IntVal = oidMess.RetIntVal;
            break;
        }

        oidMess.StrOid = oidItem.Oid;
        oidMess.Syntax = oidItem.Syntax;

        var make = SetFunc(_mibDbId, oidItem, _srcIpAddress, false);

        // For version 0, codes 7, 8 and 10 become status 3, and codes 6 and 17 become status 2.
        // Other codes, and every code for other versions, pass through unchanged.
        if (make != 0 && _snmp.ErrSts == 0)
        {
          _snmp.ErrIdx = idx;
          switch (_snmp.Ver)
          {
            case 0:
              switch (make)
              {
                case 7 or 8 or 10:
                  _snmp.ErrSts = 3;
                  break;

                case 6 or 17:
                  _snmp.ErrSts = 2;
                  break;

                default:
                  _snmp.ErrSts = make;
                  break;
              }

              break;

            default:
              _snmp.ErrSts = make;
              break;
          }
        }

        itemList.Add(oidItem);
        idx++;
      }

      idx = 1;
      // Nothing is written unless every check in the first pass returned 0.
      if (_snmp.ErrSts == 0)
      {
        itemList.ForEach(x =>
        {
          var make = SetFunc(_mibDbId, x, _srcIpAddress, true);
          if (make != 0 && _snmp.ErrSts == 0)
          {
            _snmp.ErrIdx = idx;
            switch (_snmp.Ver)
            {
              case 0:
                switch (make)
                {
                  case 7 or 8 or 10:
                    _snmp.ErrSts = 3;
                    break;

                  case 6 or 17:
                    _snmp.ErrSts = 2;
                    break;

                  default:
                    _snmp.ErrSts = make;
                    break;
                }

                break;

              default:
                _snmp.ErrSts = make;
                break;
            }
          }

          idx++;
        });
      }

      _snmp.Operation = (int) SnmpBase.SnmpPduType.GetResponse;
      if (_snmp.Ver == 0)
      {
        _snmp.Operation = -1;
      }
    }

    /// <summary>
    /// Fills each requested varbind with a delegate's value: ope 0 calls GetFunc for the exact OID
    /// and ope 1 calls GetNextFunc. A missing value is handled by version. Version 0 sets ErrSts 2
    /// with the index of the first miss. Other versions give that varbind a NoSuchObject,
    /// NoSuchInstance or EndOfMibView marker and leave ErrSts alone.
    /// </summary>
    private void GetAction(int ope)
    {
      var idx = 1;
      foreach (var oidMess in _snmp.GetOidMessAll())
      {
        OidData oidItem = null;

        switch (ope)
        {
          case 0:

            oidItem = GetFunc(_mibDbId, oidMess.StrRetOid, _srcIpAddress, _srcMacAddress);
            break;

          case 1:
            try
            {
              oidItem = GetNextFunc(_mibDbId, oidMess.StrRetOid, _srcIpAddress, _srcMacAddress);
            }
            catch (Exception)
            {
              oidItem = null;
            }

            break;
        }

        if (_snmp.Ver == 0)
        {
          if (oidItem == null || _snmp.ErrSts == 2)
          {
            oidMess.StrOid = oidMess.StrRetOid;
            if (_snmp.ErrSts != 2)
            {
              _snmp.ErrSts = 2;
              _snmp.ErrIdx = idx;
            }

            continue;
          }
        }
        else
        {
          if (oidItem == null)
          {
            if (ope == 1)
            {
              oidMess.StrOid = oidMess.StrRetOid;
              oidMess.Syntax = (int) SnmpBase.SnmpSyntaxType.EndOfMibView;
              continue;
            }

            oidMess.StrOid = oidMess.StrRetOid;
            var tempStrOid = oidMess.StrOid;
            var lastDot = tempStrOid.LastIndexOf(".", StringComparison.Ordinal);
            if (lastDot == -1)
            {
              oidMess.Syntax = (int) SnmpBase.SnmpSyntaxType.NoSuchObject;
              continue;
            }

            int addr;
            if (!int.TryParse(tempStrOid.Substring(lastDot + 1, tempStrOid.Length - lastDot - 1), out addr))
            {
              oidMess.Syntax = (int) SnmpBase.SnmpSyntaxType.NoSuchObject;
              continue;
            }

            if (addr is 1 or 0)
            {
              oidMess.Syntax = (int) SnmpBase.SnmpSyntaxType.NoSuchObject;
              continue;
            }

            var tempNewBaseOid = tempStrOid.Substring(0, lastDot + 1) + "1";
            oidItem = GetFunc(_mibDbId, tempNewBaseOid, _srcIpAddress, _srcMacAddress);
            oidMess.Syntax = oidItem == null ? (int) SnmpBase.SnmpSyntaxType.NoSuchObject : (int) SnmpBase.SnmpSyntaxType.NoSuchInstance;
            continue;
          }
        }

        oidMess.StrOid = oidItem.Oid;
        oidMess.Syntax = oidItem.Syntax;
        switch (oidItem.Syntax)
        {
          case (int) SnmpBase.SnmpSyntaxType.DisplayString:
          case (int) SnmpBase.SnmpSyntaxType.Opaque:
            // A non-empty HexValue takes precedence and is stored as raw bytes. Otherwise the text
            // value, with null turned into an empty string, is copied through Set.
            if (string.IsNullOrEmpty(oidItem.HexValue))
            {
              oidItem.Ostring = oidItem.Ostring ?? string.Empty;
              oidMess.Set(oidItem);
            }
            else
            {
              oidMess.Str.SetHex(oidItem.HexValue);
            }

            break;

          case (int) SnmpBase.SnmpSyntaxType.Oid:
          case (int) SnmpBase.SnmpSyntaxType.IpAddress:
            oidMess.Set(oidItem);
            break;

          default:
            oidMess.IntVal = oidItem.IntValue;
            break;
        }

        idx++;
      }

      // Any error status turns every varbind in the response into Null.
      if (_snmp.ErrSts != 0)
      {
        _snmp.GetOidMessAll().ForEach(x => { x.Syntax = (int) SnmpBase.SnmpSyntaxType.Null; });
      }

      _snmp.Operation = (int) SnmpBase.SnmpPduType.GetResponse;
    }

    /// <summary>
    /// Adds the GetNext result for oid to list and advances oid to it for the next repetition. When
    /// the delegate returns null or throws, an EndOfMibView entry for the current oid is added
    /// instead, and -1 tells the caller to stop repeating.
    /// </summary>
    private int GetBulkActionAddList(ref string oid, List<OidData> list)
    {
      OidData oidItem;
      try
      {
        oidItem = GetNextFunc(_mibDbId, oid, _srcIpAddress, _srcMacAddress);
      }
      catch (Exception)
      {
        oidItem = null;
      }

      if (oidItem == null)
      {
        oidItem = new OidData
        {
          Oid = oid,
          Syntax = (int) SnmpBase.SnmpSyntaxType.EndOfMibView
        };
        list.Add(oidItem);
        return -1;
      }

      oid = oidItem.Oid;
      list.Add(oidItem);

      return 0;
    }

    /// <summary>
    /// The first RcvNonRepeaters varbinds get one GetNext each. Every later varbind gets up to
    /// RcvMaxRepetitions, stopping early at the end of the MIB view. Results are grouped per
    /// requested OID in request order, then replace the request's varbinds. Example: with
    /// non-repeaters 1, max-repetitions 3 and two OIDs, the first OID yields one item and the
    /// second up to three. Max-repetitions of 0 or less yields nothing for the repeated OIDs.
    /// </summary>
    private void GetBulkAction()
    {
      var nonReapeters = _snmp.RcvNonRepeaters;

      var idx = 1;
      var itemList = new List<OidData>();
      foreach (var oidMess in _snmp.GetOidMessAll())
      {
        var streach = oidMess.StrRetOid;

        if (idx > nonReapeters)
        {
          for (var i = 0; i < _snmp.RcvMaxRepetitions; i++)
          {
            if (GetBulkActionAddList(ref streach, itemList) == -1)
            {
              break;
            }
          }
        }
        else
        {
          GetBulkActionAddList(ref streach, itemList);
        }

        idx++;
      }

      _snmp.OidMessClear();

      itemList.ForEach(x => { _snmp.SetOidMess(x); });
      _snmp.Operation = (int) SnmpBase.SnmpPduType.GetResponse;
    }

    /// <summary>
    /// Resets V3AuthEngineId to the initial engine ID and sizes the auth-parameter buffer from the
    /// auth protocol: 12 bytes by default, or 24, 32 and 48 for protocols 3, 4 and 5. It sets the
    /// privacy-parameter buffer to 8 bytes and clears the receive fields. Then it BER-decodes into
    /// _snmp, returning 0 on success and -1 on any decoder failure.
    /// </summary>
    private int Decode(byte[] rcvBytes)
    {
      _snmp.V3AuthEngineId = new byte[_snmp.V3AuthInitEngineId.Length];
      Buffer.BlockCopy(_snmp.V3AuthInitEngineId, 0, _snmp.V3AuthEngineId, 0, _snmp.V3AuthInitEngineId.Length);
      if (_snmp.V3AuthParameters.Length != 12)
      {
        _snmp.V3AuthParameters = new byte[12];
      }

      switch (_snmp.V3AuthProto)
      {
        case 3:
          _snmp.V3AuthParameters = new byte[24];
          break;

        case 4:
          _snmp.V3AuthParameters = new byte[32];
          break;

        case 5:
          _snmp.V3AuthParameters = new byte[48];
          break;
      }

      if (_snmp.V3PrivacyParameters.Length != 8)
      {
        _snmp.V3PrivacyParameters = new byte[8];
      }

      SnmpReceiveInit();
      return OidDecode.BerDecode(_snmp, null, rcvBytes) != 0 ? -1 : 0;
    }

    /// <summary>
    /// Runs the SNMPv3 checks in a fixed order. On the first failure it sends a Report carrying the
    /// matching counter, incremented, and returns a nonzero code. The codes are 4 for a different
    /// engine ID, 2 outside the time window, 5 when decoding failed, 3 for an unknown user or
    /// context, and 1 when the security model is not 3. Because the engine-ID check comes first, a
    /// request with another engine ID gets a report with this agent's ID even if it failed to
    /// decode.
    /// </summary>
    private int V3Check(IPEndPoint remoteEp, int decRet)
    {
      if (!_snmp.RcvV3AuthEngineId.SequenceEqual(_config.EngineId))
      {
        _snmp.OidMessClear();
        OidData result = new OidData
        {
          Oid = "1.3.6.1.6.3.15.1.1.4.0",
          Syntax = (int) (SnmpBase.SnmpSyntaxBytes.Counter)
        };
        result.IntValue = (uint) ++_usmStatsUnknownEngineIDs;
        OidData itemUnknownEngineIds = result;

        _snmp.SetOidMess(itemUnknownEngineIds);
        V3ReportInit(string.Empty);
        Send(remoteEp.Address.ToString(), remoteEp.Port);
        return 4;
      }

      // Engine time is refreshed from the stopwatch before the window test, and is left unchanged
      // if the seconds no longer fit in an int.
      if (_sw.ElapsedMilliseconds / 1000 <= int.MaxValue)
      {
        _snmp.V3AuthEngineTime = (int) (_sw.ElapsedMilliseconds / 1000);
      }

      // The request must carry the same boots and a time within 150 seconds of the local one: with
      // a local time of 1000, times 850 through 1150 pass. This report is built with V3Init, so
      // unlike the others it keeps the request's auth and privacy flags.
      if (_snmp.RcvV3AuthEngineBoots != _snmp.V3AuthEngineBoots || _snmp.RcvV3AuthEngineTime > _snmp.V3AuthEngineTime + 150 ||
        _snmp.RcvV3AuthEngineTime < _snmp.V3AuthEngineTime - 150)
      {
        _snmp.OidMessClear();
        OidData result = new OidData
        {
          Oid = "1.3.6.1.6.3.15.1.1.2.0",
          Syntax = (int) (SnmpBase.SnmpSyntaxBytes.Counter)
        };
        result.IntValue = (uint) ++_usmStatsNotInTimeWindows;
        OidData itemNotInTimeWindows = result;

        _snmp.SetOidMess(itemNotInTimeWindows);
        V3Init();
        _snmp.Operation = (int) SnmpBase.SnmpPduType.Report;
        Send(remoteEp.Address.ToString(), remoteEp.Port);
        return 2;
      }

      // decRet is checked only after the engine and time checks, so a decode failure is reported
      // as a wrong digest.
      if (decRet != 0)
      {
        _snmp.OidMessClear();
        OidData result = new OidData
        {
          Oid = "1.3.6.1.6.3.15.1.1.5.0",
          Syntax = (int) (SnmpBase.SnmpSyntaxBytes.Counter)
        };
        result.IntValue = (uint) ++_usmStatsWrongDigests;
        OidData itemWrongDigests = result;

        _snmp.SetOidMess(itemWrongDigests);
        V3ReportInit(string.Empty);
        Send(remoteEp.Address.ToString(), remoteEp.Port);
        return 5;
      }

      if (_config.UserName != _snmp.RcvV3UserName.GetString() || _config.ContextName != _snmp.RcvV3ContextName.GetString())
      {
        _snmp.OidMessClear();
        OidData result = new OidData
        {
          Oid = "1.3.6.1.6.3.15.1.1.3.0",
          Syntax = (int) (SnmpBase.SnmpSyntaxBytes.Counter)
        };
        result.IntValue = (uint) ++_usmStatsUnknownUserNames;
        OidData itemUnknownNames = result;

        _snmp.SetOidMess(itemUnknownNames);
        V3ReportInit("initial");
        Send(remoteEp.Address.ToString(), remoteEp.Port);
        return 3;
      }

      if (3 != _snmp.RcvV3GlobalDataSecurityModel)
      {
        _snmp.OidMessClear();
        OidData result = new OidData
        {
          Oid = "1.3.6.1.6.3.15.1.1.1.0",
          Syntax = (int) (SnmpBase.SnmpSyntaxBytes.Counter)
        };
        result.IntValue = (uint) ++_usmStatsUnsupportedSecLevels;
        OidData itemUnsupportedLevels = result;

        _snmp.SetOidMess(itemUnsupportedLevels);
        V3ReportInit(string.Empty);
        Send(remoteEp.Address.ToString(), remoteEp.Port);
        return 1;
      }

      return 0;
    }

    /// <summary>
    /// Prepares an unauthenticated Report: flags 0, empty auth and privacy parameters, and this
    /// agent's engine ID, boots and time. The context name is echoed only when it is non-empty and
    /// matches the config. The user name is name when one is given; otherwise it is the config user
    /// when the request's user matches, and empty if not.
    /// </summary>
    private void V3ReportInit(string name)
    {
      _snmp.Ver = 3;
      _snmp.RequestId = _snmp.RcvRequestId;
      _snmp.V3GlobalDataMsgFlag = 0;

      if (_snmp.RcvV3ContextName.GetString() != string.Empty && _snmp.RcvV3ContextName.GetString() == _config.ContextName)
      {
        _snmp.V3ContextName.SetString(_config.ContextName);
      }
      else
      {
        _snmp.V3ContextName.SetString(string.Empty);
      }

      if (name != string.Empty)
      {
        _snmp.V3UserName.SetString(name);
      }
      else if (_snmp.RcvV3UserName.GetString() == _config.UserName)
      {
        _snmp.V3UserName.SetString(_config.UserName);
      }
      else
      {
        _snmp.V3UserName.SetString(name);
      }

      _snmp.V3AuthEngineId = new byte[_config.EngineId.Length];
      _snmp.V3ContextEngineId = new byte[_config.EngineId.Length];
      Buffer.BlockCopy(_config.EngineId, 0, _snmp.V3AuthEngineId, 0, _config.EngineId.Length);
      Buffer.BlockCopy(_config.EngineId, 0, _snmp.V3ContextEngineId, 0, _config.EngineId.Length);
      _snmp.V3AuthEngineBoots = _config.V3AuthEngineBoots;
      _snmp.V3GlobalDataMsgid = _snmp.RcvV3GlobalDataMsgid;
      _snmp.V3AuthParameters = Array.Empty<byte>();
      _snmp.V3PrivacyParameters = Array.Empty<byte>();
      _snmp.V3AuthProto = _config.V3AuthProto;

      // When the stopwatch seconds exceed int.MaxValue, the stopwatch restarts, boots is
      // incremented in both _snmp and _config, and time starts again at 0.
      if (_sw.ElapsedMilliseconds / 1000 > int.MaxValue)
      {
        _sw.Restart();
        _snmp.V3AuthEngineBoots = _config.V3AuthEngineBoots = ++_snmp.V3AuthEngineBoots;
        _snmp.V3AuthEngineTime = 0;
      }
      else
      {
        _snmp.V3AuthEngineTime = (int) (_sw.ElapsedMilliseconds / 1000);
      }

      _snmp.Operation = (int) SnmpBase.SnmpPduType.Report;
    }

    /// <summary>
    /// Prepares the v3 header of a reply. It copies the request ID and message ID, and sets flag
    /// bit 0x1 (with the config user and context) and bit 0x2 only if the request had them. Engine
    /// ID, boots and time come from the configuration and the stopwatch. The parameter buffers are
    /// sized as in Decode, using the auth protocol already in _snmp before it is reset from the
    /// config.
    /// </summary>
    private void V3Init()
    {
      _snmp.Ver = 3;
      _snmp.RequestId = _snmp.RcvRequestId;
      _snmp.V3GlobalDataMsgFlag = 0;
      _snmp.V3ContextName.SetString(string.Empty);
      _snmp.V3UserName.SetString(string.Empty);

      if ((_snmp.RcvV3GlobalDataMsgFlag & 0x1) != 0)
      {
        _snmp.V3GlobalDataMsgFlag |= 0x1;
        _snmp.V3ContextName.SetString(_config.ContextName);
        _snmp.V3UserName.SetString(_config.UserName);
      }

      if ((_snmp.RcvV3GlobalDataMsgFlag & 0x2) != 0)
      {
        _snmp.V3GlobalDataMsgFlag |= 0x2;
      }

      _snmp.V3AuthEngineId = new byte[_config.EngineId.Length];
      _snmp.V3ContextEngineId = new byte[_config.EngineId.Length];
      Buffer.BlockCopy(_config.EngineId, 0, _snmp.V3AuthEngineId, 0, _config.EngineId.Length);
      Buffer.BlockCopy(_config.EngineId, 0, _snmp.V3ContextEngineId, 0, _config.EngineId.Length);
      _snmp.V3AuthEngineBoots = _config.V3AuthEngineBoots;
      _snmp.V3GlobalDataMsgid = _snmp.RcvV3GlobalDataMsgid;

      if (_snmp.V3AuthParameters.Length != 12)
      {
        _snmp.V3AuthParameters = new byte[12];
      }

      switch (_snmp.V3AuthProto)
      {
        case 3:
          _snmp.V3AuthParameters = new byte[24];
          break;

        case 4:
          _snmp.V3AuthParameters = new byte[32];
          break;

        case 5:
          _snmp.V3AuthParameters = new byte[48];
          break;
      }

      if (_snmp.V3PrivacyParameters.Length != 8)
      {
        _snmp.V3PrivacyParameters = new byte[8];
      }

      _snmp.V3AuthProto = _config.V3AuthProto;

      if (_sw.ElapsedMilliseconds / 1000 > int.MaxValue)
      {
        _sw.Restart();
        _snmp.V3AuthEngineBoots = _config.V3AuthEngineBoots = ++_snmp.V3AuthEngineBoots;
        _snmp.V3AuthEngineTime = 0;
      }
      else
      {
        _snmp.V3AuthEngineTime = (int) (_sw.ElapsedMilliseconds / 1000);
      }
    }

    /// <summary>
    /// Version 3 replies get a full header from V3Init; other versions only need the request ID
    /// echoed.
    /// </summary>
    private void SnmpSendInit()
    {
      if (_snmp.Ver == 3)
      {
        V3Init();
      }
      else
      {
        _snmp.RequestId = _snmp.RcvRequestId;
      }
    }

    /// <summary>
    /// Clears the fields the decoder fills. The v3 receive fields are reset only when the message
    /// previously held in _snmp was version 3.
    /// </summary>
    private void SnmpReceiveInit()
    {
      if (_snmp.Ver == 3)
      {
        _snmp.RcvV3AuthEngineId = new byte[_snmp.V3AuthInitEngineId.Length];
        _snmp.RcvV3ContextEngineId = new byte[_snmp.V3AuthInitEngineId.Length];
        Buffer.BlockCopy(_snmp.V3AuthInitEngineId, 0, _snmp.RcvV3AuthEngineId, 0, _snmp.V3AuthInitEngineId.Length);
        Buffer.BlockCopy(_snmp.V3AuthInitEngineId, 0, _snmp.RcvV3ContextEngineId, 0, _snmp.V3AuthInitEngineId.Length);
        _snmp.RcvV3AuthEngineBoots = 0;
        _snmp.RcvV3AuthEngineTime = 0;
        _snmp.RcvV3GlobalDataMaxSize = 0;
        _snmp.RcvV3GlobalDataMsgid = 0;
        _snmp.RcvV3GlobalDataSecurityModel = 0;
        _snmp.RcvV3GlobalDataMsgFlag = 0;
        _snmp.RcvV3UserName = new OctStr();
        _snmp.RcvV3ContextName = new OctStr();
        Array.Clear(_snmp.RcvV3PrivacyParameters, 0, _snmp.RcvV3PrivacyParameters.Length);
      }

      _snmp.RcvMaxRepetitions = 0;
      _snmp.RcvNonRepeaters = 0;

      _snmp.RcvOperation = 0;
      _snmp.RcvRequestId = 0;

      _snmp.RcvReadCommunity = new OctStr();
      _snmp.RcvWriteCommunity = new OctStr();
    }

    /// <summary>
    /// Encodes _snmp with the v1/v2c or the v3 encoder, chosen by Ver, and sends it to the
    /// request's sender. An encoding error drops the reply, and send errors are ignored.
    /// </summary>
    private void Send(string ip, int port)
    {
      var ms = new MemoryStream();
      switch (_snmp.Ver)
      {
        case 0:
        case 1:
          {
            var snmpEnc = new OidEncode();
            if (snmpEnc.BerEncode(_snmp, ms) != 0)
            {
              return;
            }
          }
          break;

        case 3:
          if (OidEncodeV3.BerEncodeV3(_snmp, ms) != 0)
          {
            return;
          }

          break;
      }

      try
      {
        _snmpAgentUdp.Send(ms.ToArray(), ms.ToArray().Length, ip, port);
      }
      catch
      {
      }
    }
  }
}
