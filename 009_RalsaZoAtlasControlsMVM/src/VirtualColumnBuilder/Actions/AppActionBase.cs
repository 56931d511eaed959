/*
 * Base for action messages; Cast<T> throws InvalidCastException on a type mismatch.
 */
namespace RalsaZo.Atlas.Controls.MVM.VirtualColumnBuilder.Actions
{
    public abstract class AppActionBase
    {
        public T Cast<T>()
            where T : AppActionBase
        {
            return (T)this;
        }
    }
}
