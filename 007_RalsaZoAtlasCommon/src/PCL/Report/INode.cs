/*
 * Report node that exposes its payload as a read-only object.
 */
namespace RalsaZo.Atlas.Common.PCL.Report
{
    public interface INode
    {
        object Data { get; }
    }
}
