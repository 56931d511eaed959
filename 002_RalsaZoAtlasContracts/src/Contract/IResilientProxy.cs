/*
 * A plain interface, not a WCF contract, that declares one parameterless CloseProxy method.
 */
namespace RalsaZo.Atlas.Contracts.Contract
{
    public interface IResilientProxy
    {
        void CloseProxy();
    }
}
