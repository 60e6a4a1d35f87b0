/*
 * Wire enum of license kinds; Licenser.getLicense maps each to a record.
 */
using System.Runtime.Serialization;

namespace SabreToothWS
{
    [DataContract]
    public enum LicenseType
    {
        [EnumMember]
        MacLicense,
    }
}
