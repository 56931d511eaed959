/*
 * Backs a wizard step where the user links fields of earlier queries to fields of a target query.
 * LinkBuilderViewModel wraps each source LinkField in a LinkFieldViewModel and groups them by
 * source query index through LinkFieldGroupDescription. It also builds one FieldJoinViewModel per
 * join of the target's Relation. Each join view model writes straight into its NewFieldJoin and
 * calls back into the builder when its source changes. The builder then keeps all joins on one
 * source query and marks which source fields stay selectable.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Controls.MVM.Wizards.Query;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.FieldSelector
{
	/// <summary>
	/// Group key for the source field view; equality rests on Index alone, so fields from the same
	/// source query index share one group whatever their Field.
	/// </summary>
	public class LinkGroupNode : ViewModelBase
	{
		public int Index { get; set; }
		public ServerQueryVM SourceServerQueryVm { get; set; }
		public LinkFieldViewModel Field { get; set; }

		public LinkGroupNode( int index, ServerQueryVM sourceServerQueryVM, LinkFieldViewModel field)
		{
			Index = index;
			SourceServerQueryVm = sourceServerQueryVM;
			Field = field;
		}

		public override int GetHashCode()
		{
			return Index.GetHashCode();
		}


		/// <summary>
		/// Any object whose hash code equals Index counts as equal.
		/// </summary>
		public override bool Equals( object obj )
		{
			return obj != null && GetHashCode().Equals( obj.GetHashCode() );
		}
	}

	internal class LinkFieldGroupDescription : GroupDescription
	{
		/// <summary>
		/// Items that are not LinkFieldViewModel get a null group name.
		/// </summary>
		public override object GroupNameFromItem( object item, int level, System.Globalization.CultureInfo culture )
		{
			LinkFieldViewModel linkField = item as LinkFieldViewModel;
			if (linkField != null)
			{
				return new LinkGroupNode( linkField.Field.SourceQueryIndex, linkField.Field.ServerQueryVm, linkField );
			}
			return null;
		}
	}

	public class LinkBuilderViewModel : ViewModelBase
	{
		private bool _isRenameDataSourceLabel;
		private ServerQueryVM _targetServerQueryVm;
		private readonly ObservableCollection<LinkFieldViewModel> _sourceFields = new ObservableCollection<LinkFieldViewModel>();
		private readonly ObservableCollection<FieldJoinViewModel> _fieldJoins = new ObservableCollection<FieldJoinViewModel>();

		/// <summary>
		/// this() runs first, so grouping is in place before the fields are added; the target
		/// setter then loads the joins, and only after that is the FieldJoins handler attached.
		/// </summary>
		public LinkBuilderViewModel( IAtlasController atlas, IList<LinkField> sources, ServerQueryVM targetServerQueryVm ) : this()
		{
			SourceFields.AddRange( sources
				.Select( field => new LinkFieldViewModel( field)) );
			Atlas = atlas;
			TargetServerQueryVm = targetServerQueryVm;

			CollectionChangedEventManager.AddHandler(FieldJoins, OnFieldJoinsCollectionChanged);
			OnFieldJoinsCollectionChanged( FieldJoins, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
		}

		/// <summary>
		/// Handlers of removed joins are dropped, then every current join is unsubscribed and
		/// subscribed again, so no join ends up with two SourceField subscriptions however often
		/// the collection changes.
		/// </summary>
		private void OnFieldJoinsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			if (e.OldItems != null)
			{
				foreach (var item in e.OldItems)
				{
					FieldJoinViewModel fieldJoin = item as FieldJoinViewModel;
					if (fieldJoin != null)
					{
						PropertyChangedEventManager.RemoveHandler( fieldJoin, OnSourceFieldChanged, GetPropertyName( () => fieldJoin.SourceField ) );
					}
				}
			}

			foreach (var item in FieldJoins)
			{
				var fieldJoinItem = item;
				if (fieldJoinItem != null)
				{
					string propertyName = GetPropertyName( () => fieldJoinItem.SourceField );
					PropertyChangedEventManager.RemoveHandler( fieldJoinItem, OnSourceFieldChanged, propertyName );
					PropertyChangedEventManager.AddHandler( fieldJoinItem, OnSourceFieldChanged, propertyName );
				}
			}
		}

		/// <summary>
		/// Installs grouping on the default view of SourceFields; used alone by the sample factory,
		/// which therefore has no Atlas and no FieldJoins handler.
		/// </summary>
		private LinkBuilderViewModel()
		{
			ICollectionView view = CollectionViewSource.GetDefaultView( SourceFields );
			if (view != null)
			{
				if (view.CanGroup)
				{
					view.GroupDescriptions.Clear();
					view.GroupDescriptions.Add( new LinkFieldGroupDescription() );
				}
			}
		}

		public IAtlasController Atlas { get; set; }

		public ServerQueryVM TargetServerQueryVm
		{
			get { return _targetServerQueryVm; }
			set
			{
				_targetServerQueryVm = value;
				LoadQueryRelation( value );
				RaisePropertyChanged( () => TargetServerQueryVm );
			}
		}

		/// <summary>
		/// Discards the join view models and rebuilds one per relation join, in order, so
		/// FieldJoins mirrors relation.FieldJoins one to one.
		/// </summary>
		private void LoadQueryRelation( ServerQueryVM targetServerQueryVM )
		{
			FieldJoins.Clear();
			if (targetServerQueryVM != null)
			{
				var relation = targetServerQueryVM.Relation;
				if (relation != null)
				{
					for (int i = 0; i < relation.FieldJoins.Count; i++)
					{
						var fieldJoin = new FieldJoinViewModel(relation.FieldJoins[i], this, SourceFields );
						FieldJoins.Add( fieldJoin );
					}
				}
			}
			UpdateActiveSourceFields();
			RaisePropertyChanged( () => AreLinksValid );
		}

		private void OnSourceFieldChanged( object sender, PropertyChangedEventArgs e )
		{
			UpdateActiveSourceFields();
		}

		/// <summary>
		/// With more than one join and a non-negative index from GetSourceQueryIndex, only fields
		/// of that source query stay active; otherwise all are. Example: two joins and index 1
		/// leave the index-1 fields active and the index-0 fields inactive, while a single join
		/// leaves all active. Without TargetServerQueryVm or its Relation all fields are active.
		/// </summary>
		private void UpdateActiveSourceFields()
		{
			var relation = TargetServerQueryVm?.Relation;
			int index = relation != null ? relation.GetSourceQueryIndex() : -1;
			int fieldJoinCount = relation != null ? relation.FieldJoins.Count : 0;
			foreach (var field in SourceFields)
			{
				if (fieldJoinCount > 1 && index >= 0)
				{
					field.IsActive = field.Field.SourceQueryIndex == index;
				}
				else
				{
					field.IsActive = true;
				}
			}
		}

		public int DisplayIndex { get; set; }

		private ObservableCollection<LinkFieldViewModel> SourceFields
		{
			get { return _sourceFields; }
		}

		public DataSourceJoinMode JoinMode
		{
			get { return TargetServerQueryVm.Relation.JoinMode; }
			set
			{
				TargetServerQueryVm.Relation.JoinMode = value;
				RaisePropertyChanged( () => JoinMode );
			}
		}

		public static LinkBuilderViewModel CreateSample( bool hasSource, bool hasTarget )
		{
			return CreateSample( new SampleJoinRow( hasSource, hasTarget ) );
		}

		public class SampleJoinRow
		{
			public bool HasSource { get; set; }
			public bool HasTarget { get; set; }

			public SampleJoinRow( bool hasSource, bool hasTarget )
			{
				HasSource = hasSource;
				HasTarget = hasTarget;
			}
		}

		/// <summary>
		/// Parses rows separated by '_' with source and target flags split by '|'. Example:
		/// "true|false_false|true" gives a join with only a source field, then one with only a
		/// target field. Segments without exactly one '|' are skipped, and a flag bool.Parse
		/// rejects is rethrown with the full exception text.
		/// </summary>
		public class SamplesGenerator
		{
			public LinkBuilderViewModel this[ string code ]
			{
				get
				{
					try
					{
						string[] joins = code.Split( '_' );
						List<SampleJoinRow> sampleJoins = new List<SampleJoinRow>();
						foreach (string item in joins)
						{
							string[] row = item.Split('|');
							if (row.Length == 2)
							{
								bool hasSource = bool.Parse(row[ 0 ]);
								bool hasTarget = bool.Parse(row[ 1 ]);
								sampleJoins.Add(new SampleJoinRow(hasSource, hasTarget));
							}
						}
						return CreateSample( sampleJoins.ToArray() );
					}
					catch (Exception ex)
					{
						throw new Exception( $"Samples failed: {ex.ToString()}" );
					}
				}
			}
		}

		public static SamplesGenerator Samples
		{
			get { return new SamplesGenerator(); }
		}

		/// <summary>
		/// The four source fields reuse the target's sample fields, two with source query index 0
		/// and two with index 1, so the view shows two groups. Joins go into FieldJoins only, not
		/// into the Relation.
		/// </summary>
		private static LinkBuilderViewModel CreateSample( params SampleJoinRow[] joinSamples )
		{
			var customerTransQueryVM = new ServerQueryVM(Guid.Empty) { Connection = NewDataConnection.Create( ServiceBaseViewModel.CreateServiceSample(DataPlatform.Ax7, "Ax7" ) ) };
			customerTransQueryVM.AddDataSource( NewDataSource.CreateSample("CustTrans", "Customer Transactions") );

			LinkBuilderViewModel linkBuilder = new LinkBuilderViewModel();
			linkBuilder.TargetServerQueryVm = new ServerQueryVM(Guid.Empty)
			{
				Relation = new Query.NewRelation()
			};
			FieldVM.CreateSamples( out var _, out var targetFields);
			linkBuilder.TargetServerQueryVm.SelectedFields.AddRange( targetFields );

			Func<ServerQueryVM, int> querySourceIndex0 = ( query ) => 0;
			Func<ServerQueryVM, int> querySourceIndex1 = ( query ) => 1;

			linkBuilder.SourceFields.AddRange(
				new LinkField[]
				{
					new LinkField(customerTransQueryVM, targetFields[0], querySourceIndex0 ),
					new LinkField(customerTransQueryVM, targetFields[1], querySourceIndex0 ),
					new LinkField(customerTransQueryVM, targetFields[2], querySourceIndex1 ),
					new LinkField(customerTransQueryVM, targetFields[3], querySourceIndex1 ),
				}.Select( field => new LinkFieldViewModel( field ) ) );

			foreach (var row in joinSamples)
			{
				bool hasSource = row.HasSource;
				bool hasTarget = row.HasTarget;

				var fieldJoin = new FieldJoinViewModel( new NewFieldJoin(), linkBuilder, linkBuilder.SourceFields );
				linkBuilder.FieldJoins.Add( fieldJoin );

				// Every sample source is the first field, index 0, so OnSourceFieldChanged finds
				// no conflicting join and never reaches Atlas, which is null here.
				if (hasSource)
				{
					fieldJoin.SourceField = linkBuilder.SourceFields.First();
				}
				if (hasTarget)
				{
					fieldJoin.TargetFieldVm = linkBuilder.TargetServerQueryVm.SelectedFields.First();
				}
			}

			return linkBuilder;
		}

		/// <summary>
		/// True when there are no joins, since All holds on an empty collection; its change is
		/// raised from LoadQueryRelation.
		/// </summary>
		public bool AreLinksValid
		{
			get
			{
				return FieldJoins.All(join=> join.IsValidLink);
			}
		}


		public static LinkBuilderViewModel Sample
		{
			get { return CreateSample( true, false ); }
		}

		#region RenameDataSourceLabelCommand

		public RelayCommand BeginRenameDataSourceLabelCommand
		{
			get
			{
				return new RelayCommand(()=> IsRenameDataSourceLabel = true);
			}
		}

		public bool IsRenameDataSourceLabel
		{
			get { return _isRenameDataSourceLabel; }
			set { Set( () => IsRenameDataSourceLabel, ref _isRenameDataSourceLabel, value ); }
		}

		/// <summary>
		/// With no target or no primary data source the command does nothing.
		/// </summary>
		public RelayCommand<string> RenameDataSourceLabelCommand
		{
			get
			{
				return new RelayCommand<string>(label=>
				{
					if (TargetServerQueryVm != null && TargetServerQueryVm.PrimaryDataSource != null)
					{
						TargetServerQueryVm.PrimaryDataSource.Label = label ;
					}
				});
			}
		}

		#endregion

		public ObservableCollection<FieldJoinViewModel> FieldJoins
		{
			get { return _fieldJoins; }
		}

		#region AddFieldJoinCommand
		/// <summary>
		/// The join goes into the model Relation first, then all join view models are rebuilt from
		/// it, replacing the existing instances.
		/// </summary>
		public RelayCommand AddFieldJoinCommand
		{
			get
			{
				return new RelayCommand(() =>
				{
					NewFieldJoin newFieldJoin = new NewFieldJoin();
					this.TargetServerQueryVm.Relation.FieldJoins.Add(newFieldJoin);
					LoadQueryRelation(this.TargetServerQueryVm);
				});
			}
		}
		#endregion

		public RelayCommand<DataSourceJoinMode> SetJoinModeCommand
		{
			get
			{
				return new RelayCommand<DataSourceJoinMode>(join =>
				{
					JoinMode = join;
				});
			}
		}

		/// <summary>
		/// Makes the SourceField writes done inside the callback below return at once instead of
		/// prompting again.
		/// </summary>
		private bool _isUpdatingSourceField = false;

		/// <summary>
		/// Keeps all joins on one source query. Example: joins A and B use query 0 fields and B is
		/// switched to a query 1 field; A now conflicts, so the user is asked about 1 other join.
		/// Yes clears A's source and refreshes active fields, No restores B's previous field, which
		/// may be null. Atlas must be set whenever a prompt is needed.
		/// </summary>
		public void OnSourceFieldChanged( FieldJoinViewModel fieldJoin, LinkFieldViewModel previousSourceField )
		{
			if (_isUpdatingSourceField)
				   return;
			_isUpdatingSourceField = true;
			if (fieldJoin != null)
			{
				var sourceField = fieldJoin.SourceField;
				if (sourceField != null)
				{
					int queryIndex = sourceField.Field.SourceQueryIndex;
					List<FieldJoinViewModel> otherFieldJoins = new List<FieldJoinViewModel>();
					foreach (var item in FieldJoins)
					{
						if (item != fieldJoin && item.SourceField != null && item.SourceField.Field.SourceQueryIndex != queryIndex)
						{
							otherFieldJoins.Add( item );
						}
					}
					if (otherFieldJoins.Any())
					{
						if (MessageBoxResult.Yes == Atlas.View.ShowMessage( $"This will clear the source fields from {otherFieldJoins.Count} other join(s)", "Clear source fields?",
							MessageBoxButton.YesNo, MessageBoxImage.Question ))
						{
							foreach (var item in otherFieldJoins)
							{
								item.SourceField = null;
							}
							UpdateActiveSourceFields();
						}
						else
						{
							fieldJoin.SourceField = previousSourceField;
						}
					}
				}
			}
			_isUpdatingSourceField = false;
		}
		
		#region DeleteFieldJoinCommand
		/// <summary>
		/// Removes the view model and the model join together so FieldJoins stays aligned with the
		/// Relation; it does not itself check CanDeleteFieldJoin.
		/// </summary>
		public void DeleteFieldJoin( FieldJoinViewModel fieldJoin )
		{
			if (fieldJoin != null)
			{
				FieldJoins.Remove(fieldJoin);
				TargetServerQueryVm.Relation.RemoveFieldJoin(fieldJoin.FieldJoin );
				UpdateActiveSourceFields();
				RaisePropertyChanged( () => AreLinksValid );
			}
		}
		#endregion

		/// <summary>
		/// Allowed only while more than one join exists, so DeleteCommand cannot remove the last
		/// one.
		/// </summary>
		public bool CanDeleteFieldJoin( FieldJoinViewModel fieldJoin )
		{
			return FieldJoins.Count > 1;
		}


		/// <summary>
		/// Maps a model LinkField to its view model in SourceFields by IsEqual; null for a null
		/// field or no match.
		/// </summary>
		public LinkFieldViewModel GetSourceField( LinkField sourceField )
		{
			if (sourceField != null)
			{
				return SourceFields.FirstOrDefault(field => field.Field.IsEqual(sourceField)) ;
			}
			return null;
		}
	}

	/// <summary>
	/// Wraps one NewFieldJoin; properties read and write the model join directly, and Callback is
	/// the owning builder that resolves source fields and settles conflicts.
	/// </summary>
	public class FieldJoinViewModel : ViewModelBase
	{
		public FieldJoinViewModel( NewFieldJoin fieldJoin, LinkBuilderViewModel callback, ObservableCollection<LinkFieldViewModel> sourceFields)
		{
			FieldJoin = fieldJoin;
			Callback = callback;
			SourceFields = sourceFields;
		}

		public NewFieldJoin FieldJoin { get; set; }
		public LinkBuilderViewModel Callback { get; set; }

		public ObservableCollection<LinkFieldViewModel> SourceFields { get; set; }

		private void OnSourceFieldChanged( LinkFieldViewModel previousSourceField )
		{
			Callback.OnSourceFieldChanged( this, previousSourceField );
		}

		/// <summary>
		/// Resolved through the builder each time, so it is null when the model field matches none
		/// of the builder's source fields.
		/// </summary>
		public LinkFieldViewModel  SourceField
		{
			get
			{
				LinkField field = FieldJoin.SourceField;
				LinkFieldViewModel sourceFieldVM = null;
				if (field != null)
				{
					sourceFieldVM = Callback.GetSourceField( field );
				}
				return sourceFieldVM;
			}
			set
			{
				// The previous view model is captured before the model is overwritten so the
				// builder can restore it if the user declines; notifications go out before the
				// callback.
				var filed = FieldJoin.SourceField;
				LinkFieldViewModel previousField = filed != null ? Callback.GetSourceField( filed ) : null;
				FieldJoin.SourceField = (value != null ? value.Field : null);
				RaisePropertyChanged( () => SourceField );
				RaisePropertyChanged( () => TargetFieldVm );
				OnSourceFieldChanged( previousField );
			}
		}

		public FieldVM TargetFieldVm
		{
			get { return FieldJoin.TargetFieldVm; }
			set
			{
				FieldJoin.TargetFieldVm = value;
				RaisePropertyChanged( () => SourceField );
				RaisePropertyChanged( () => TargetFieldVm );
			}
		}

		public bool IsValidLink
		{
			get
			{
				return SourceField != null && TargetFieldVm != null;
			}
		}

		public RelayCommand DeleteCommand
		{
			get
			{
				return new RelayCommand(() =>
					{
						Callback.DeleteFieldJoin(this);
					},
					()=>
					{
						return Callback.CanDeleteFieldJoin(this);
					});
			}
		}
	}

	public class LinkFieldViewModel : ViewModelBase
	{
		private bool _isActive;
		public LinkFieldViewModel( LinkField field)
		{
			Field = field;
		}

		public LinkField Field { get; set; }

		/// <summary>
		/// Set by UpdateActiveSourceFields; a change is raised only when the value differs.
		/// </summary>
		public bool IsActive
		{
			get { return _isActive; }
			set { Set( () => IsActive, ref _isActive, value ); }
		}
	}
}
