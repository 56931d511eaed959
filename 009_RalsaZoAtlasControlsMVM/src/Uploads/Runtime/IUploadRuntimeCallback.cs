/*
 * Upload runtime host: controller access and an asynchronous run of an UploadQuery that returns a
 * Task.
 */
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Runtime
{
	public interface IUploadRuntimeCallback
	{
		IAtlasController Atlas { get; }

		Task RunUploadAsync(UploadQuery uploadQuery);
	}
}
