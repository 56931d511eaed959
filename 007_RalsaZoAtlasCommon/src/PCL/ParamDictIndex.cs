/*
 * Keys for a parameter dictionary that holds user, machine and service details.
 */
namespace RalsaZo.Atlas.Common.PCL
{
    public enum ParamDictIndex
    {
        FirstName,

        Lastname,

        Email,

        MachineUserName,

        MachineUserDomain,

        ServiceConfig,

        ServiceDataPlatform
    }
}
