/*
 * Abstract base for field nodes in the field properties editor, giving subclasses a label,
 * existence and missing checks, an error message and help content.
 */
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Controls.MVM.Common;
using System;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldPropertiesEditor
{
	public abstract class EditFieldNodeBase : ViewModelBase, IHelpSource
	{
		protected static readonly string MISSING_FIELD_ERROR_TEMPLATE = "{0} ({1}) is missing";

		public abstract string Label { get; }

		/// <summary>
		/// Must be assigned before IsExist is read, since IsExist calls it on every access.
		/// </summary>
		public Func<bool> IsFieldExists { get; set; }
		public bool IsExist { get { return IsFieldExists(); } }

		public abstract bool IsMissing { get; }

		public virtual string ErrorMessage
		{
			get { return string.Empty; }
		}

		public virtual string TabTitle
		{
			get { return "Field"; }
		}

		public override void Cleanup()
		{
			base.Cleanup();
		}

		public virtual HelpViewModel Help
		{
			get { return _help; }
			set { _help = value; }
		}
		private HelpViewModel _help = HelpViewModel.Empty;
	}
}
