// Stand-in for the SnmpSharpNet package's SnmpConstants (the package is not served here): the
// SMI type tags that 002_UmbrellaPF reads, with their ASN.1 values.
namespace SnmpSharpNet
{
    public sealed class SnmpConstants
    {
        public const byte SMI_INT = 0x02;
        public const byte SMI_OCTETSTRING = 0x04;
        public const byte SMI_IPADDRESS = 0x40;
    }
}
