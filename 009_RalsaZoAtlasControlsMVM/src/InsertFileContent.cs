/*
 * Insert payload that only stores a file reference; the file is not opened here.
 */
using System.IO;

namespace RalsaZo.Atlas.Controls.MVM
{
	public class InsertFileContent : IInsertContent
	{
		public FileInfo File
		{
			get;
			set;
		}

		public InsertFileContent(FileInfo file)
		{
			this.File = file;
		}
	}
}
