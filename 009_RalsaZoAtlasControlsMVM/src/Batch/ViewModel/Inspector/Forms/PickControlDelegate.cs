/*
 * A picker gets a prompt title and reports the chosen control name back through the callback.
 */
namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Inspector.Forms
{
	public delegate void PickControlCallbackDelegate(string selectedControlName);
	public delegate void PickControlDelegate(string promptTitle, PickControlCallbackDelegate callback);
}
