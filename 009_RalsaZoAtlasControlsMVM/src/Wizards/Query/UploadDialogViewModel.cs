/*
 * Builds per-field settings for a data upload and keeps their derived display values current.
 * UploadEntity finds the fields that count as unique, falling back to index fields. Create uses
 * that result and the field's mandatory flag as defaults before the template adjusts them.
 * UploadFieldProperties holds one or more UploadValueViewModel items in Values, and a weak
 * collection handler subscribes to each item's Value change. Any change to the items, to
 * IsMandatory or to the parent and child fields re-raises Value, ValueSummary and IsValueError,
 * and Cleanup detaches the collection handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight;
using RalsaZo.Atlas.Client.Shared;
using RalsaZo.Atlas.Common.Metadata;
using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Controls.MVM.Panes.Builders.Common;
using RalsaZo.Atlas.Controls.MVM.Wizards.Common;
using RalsaZo.Atlas.Contracts;
using Telerik.Windows.Controls;

namespace RalsaZo.Atlas.Controls.MVM.Wizards.Query
{
  /// <summary>
  /// This class contains static methods related to the Entity class - these methods
  /// could also be contained in the Entity class as extension methods.
  /// 
  /// Used in the Query Wizard
  /// </summary>
  public static class UploadEntity
  {
    /// <summary>
    /// Matches by GetName rather than by reference, so a field held as a different object but with
    /// the same name still counts as unique.
    /// </summary>
    public static bool IsUniqueField(Entity entity, EntityField field)
    {
      var uniqueFields = GetUniqueFields(entity);
      return uniqueFields.Any(e => e.GetName().Equals(field.GetName()));
    }

    /// <summary>
    /// Returns the declared unique fields, or else the distinct fields named in any index; the
    /// result is empty when neither exists.
    /// </summary>
    public static IList<EntityField> GetUniqueFields(Entity entity)
    {
      var uniqueFields = entity.GetUniqueFields();
      if (!uniqueFields.Any())
      {
        // uniqueFields are not defined, so lookup from indexes
        uniqueFields = entity.Indexes
          .SelectMany(index => index.Value)
          .Distinct()
          .Select(name =>
          {
            // An index name with no matching entry in Fields leaves field null, and the Where
            // below drops it.
            EntityField field;
            entity.Fields.TryGetValue(name, out field);
            return field;
          })
          .Where(field => field != null)
          .ToList();
      }
      return uniqueFields;
    }
  }

  /// <summary>
  /// Mapping dialog view model used for mapping field values to corresponding columns in file
  /// </summary>
  public class UploadFieldProperties : ViewModelBase, IUploadValueViewModelCallback
  {
    private bool _isUnique;
    private bool _isMandatory;
    private bool _isSkipZero;
    private bool _isNumberSequence;
    private NumberSequenceCondition _numberSequenceCondition = NumberSequenceCondition.Insert;
    private FieldVM _parentFieldVm;
    private FieldVM _childFieldVm;
    private bool _isDisable;
    private UploadValueType _valueType;
    private bool _isAutoIncrementDate;
    private int _datePeriodCount;
    private MultiColumnPeriod _datePeriod;
    /// <summary>
    /// Readonly and never replaced, so the handler attached in the constructor stays on the same
    /// collection for the object's life.
    /// </summary>
    private readonly ObservableCollection2<UploadValueViewModel> _values = new ObservableCollection2<UploadValueViewModel>();
    private AtlasSnippet _calculationQuerySnippet;
    private MetaDataViewModel _metaData = new MetaDataViewModel();

    public UploadFieldProperties()
    {
      CollectionChangedEventManager.AddHandler(Values, OnValuesCollectionChanged);
    }

    /// <summary>
    /// Detaches only the collection handler; the weak per-item Value handlers are left in place.
    /// </summary>
    public override void Cleanup()
    {
      CollectionChangedEventManager.RemoveHandler(Values, OnValuesCollectionChanged);
    }

    public bool IsCompany { get; set; }

    /// <summary>
    /// Old items lose their Value handler first. Every current item is then unsubscribed and
    /// resubscribed, so each ends with exactly one handler whatever the change was, including a
    /// reset that carries no NewItems.
    /// </summary>
    private void OnValuesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      if (e.OldItems != null)
      {
        foreach (var valueItem in e.OldItems.OfType<UploadValueViewModel>())
        {
          PropertyChangedEventManager.RemoveHandler(valueItem, OnValueChanged, GetPropertyName(() => valueItem.Value));
        }
      }

      foreach (var valueItem in Values)
      {
        PropertyChangedEventManager.RemoveHandler(valueItem, OnValueChanged, GetPropertyName(() => valueItem.Value));
        PropertyChangedEventManager.AddHandler(valueItem, OnValueChanged, GetPropertyName(() => valueItem.Value));
      }

      RaiseValuePropertyEvents();
    }

    private void OnValueChanged(object sender, PropertyChangedEventArgs e)
    {
      RaiseValuePropertyEvents();

    }

    /// <summary>
    /// Value, ValueSummary and IsValueError all read the Values items, so they are raised together
    /// whenever the items or the settings they depend on change.
    /// </summary>
    private void RaiseValuePropertyEvents()
    {
      RaisePropertyChanged(() => Value);
      RaisePropertyChanged(() => ValueSummary);
      RaisePropertyChanged(() => IsValueError);
    }

    public bool IsUnique
    {
      get { return _isUnique; }
      set { Set(() => IsUnique, ref _isUnique, value); }
    }

    public bool IsMandatory
    {
      get { return _isMandatory; }
      set
      {
        Set(() => IsMandatory, ref _isMandatory, value);
        // Raised because IsValueError returns false whenever the field is not mandatory.
        RaiseValuePropertyEvents();
      }
    }

    public bool IsSkipZero
    {
      get { return _isSkipZero; }
      set { Set(() => IsSkipZero, ref _isSkipZero, value); }
    }

    public bool IsNumberSequence
    {
      get { return _isNumberSequence; }
      set { Set(() => IsNumberSequence, ref _isNumberSequence, value); }
    }

    public NumberSequenceCondition NumberSequenceCondition
    {
      get { return _numberSequenceCondition; }
      set { Set(() => NumberSequenceCondition, ref _numberSequenceCondition, value); }
    }

    public FieldVM ParentFieldVm
    {
      get { return _parentFieldVm; }
      set
      {
        Set(() => ParentFieldVm, ref _parentFieldVm, value);
        RaiseValuePropertyEvents();
      }
    }

    public FieldVM ChildFieldVm
    {
      get { return _childFieldVm; }
      set
      {
        Set(() => ChildFieldVm, ref _childFieldVm, value);
        RaiseValuePropertyEvents();
      }
    }

    public bool IsDisable
    {
      get { return _isDisable; }
      set { Set(() => IsDisable, ref _isDisable, value); }
    }

    public UploadValueType ValueType
    {
      get { return _valueType; }
      set
      {
        Set(() => ValueType, ref _valueType, value);

        // The summary is built differently for each value type, so it must be refreshed when the
        // type changes.
        RaisePropertyChanged(() => ValueSummary);
        RaisePropertyChanged(() => IsValueError);
      }
    }

    public bool IsAutoIncrementDate
    {
      get { return _isAutoIncrementDate; }
      set { Set(() => IsAutoIncrementDate, ref _isAutoIncrementDate, value); }
    }

    public int DatePeriodCount
    {
      get { return _datePeriodCount; }
      set { Set(() => DatePeriodCount, ref _datePeriodCount, value); }
    }

    public MultiColumnPeriod DatePeriod
    {
      get { return _datePeriod; }
      set { Set(() => DatePeriod, ref _datePeriod, value); }
    }

    public ObservableCollection2<UploadValueViewModel> Values
    {
      get { return _values; }

    }

    /// <summary>
    /// Never returns null: reading it on an empty collection adds a new item, which fires the
    /// collection handler and raises Value again.
    /// </summary>
    public UploadValueViewModel Value
    {
      get
      {
        var uploadValue = Values.FirstOrDefault();
        if (uploadValue == null)
        {
          uploadValue = new UploadValueViewModel(this);
          Values.Add(uploadValue);
        }

        return uploadValue;
      }
    }

    public ClientQuery GetCalculationQuery()
    {
      // Null when no snippet is set or when the snippet holds no ClientQuery.
      return CalculationQuerySnippet?.Queries.OfType<ClientQuery>().FirstOrDefault();
    }

    public AtlasSnippet CalculationQuerySnippet
    {
      get { return _calculationQuerySnippet; }
      set
      {
        Set(() => CalculationQuerySnippet, ref _calculationQuerySnippet, value);

        // An empty property name tells bindings that every property changed, so IsValueError and
        // the summary are refreshed as well.
        RaisePropertyChanged(string.Empty);
      }
    }

    public string ValueSummary
    {
      get
      {
        switch (ValueType)
        {
          case UploadValueType.Value:
          case UploadValueType.Incremental:
            return Value.Value;
          case UploadValueType.MultiColumns:
            // Blank entries are dropped, so the values A, blank and C give A,C.
            return string.Join(",", Values.Select(v => v.Value).Where(value => !string.IsNullOrWhiteSpace(value)));
          case UploadValueType.ParentField:
            if (ParentFieldVm == null)
            {
              return "(Parent FieldVm not set)";
            }
            return ParentFieldVm.Name;
          case UploadValueType.ChildField:
            if (ChildFieldVm == null)
            {
              return "(Child FieldVm not set)";
            }
            return ChildFieldVm.Name;
          case UploadValueType.ReferenceField:
            return "(Not set)";
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Items find their position through this callback; an item not in Values gets -1.
    /// </summary>
    int IUploadValueViewModelCallback.GetIndex(UploadValueViewModel value)
    {
      return Values.IndexOf(value);
    }

    /// <summary>
    /// Keeps the first numColumns existing items, so their values survive, and appends new items up
    /// to the count. From 2 items, a count of 4 gives the 2 old items plus 2 new ones, and a count
    /// of 1 keeps only the first. A zero or negative count leaves Values empty.
    /// </summary>
    public void SetMultiColumns(int numColumns)
    {
      var valuesList = Values.Take(numColumns).ToList();

      var createCount = numColumns - valuesList.Count;
      for (var i = 0; i < createCount; ++i)
      {
        valuesList.Add(new UploadValueViewModel(this));
      }

      Values.SuspendEvents();

      Values.Clear();
      Values.AddRange(valuesList);

      Values.ResumeEvents();
    }

    public bool IsValueError
    {
      get
      {
        // Mandatory
        if (IsMandatory)
        {
          // For the value-based types, the field is in error only when every item is empty. An
          // empty Values collection also counts as an error, because All is true when there are no
          // items.
          switch (ValueType)
          {
            case UploadValueType.Value:
            case UploadValueType.Incremental:
            case UploadValueType.MultiColumns:
              return Values.All(v => string.IsNullOrEmpty(v.Value));
            case UploadValueType.ParentField:
              return ParentFieldVm == null;
            case UploadValueType.ChildField:
              return ChildFieldVm == null;
            case UploadValueType.ReferenceField:
              return CalculationQuerySnippet == null;
            default:
              throw new ArgumentOutOfRangeException();
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Setting null is allowed; the next read creates a fresh, empty MetaDataViewModel.
    /// </summary>
    public MetaDataViewModel MetaData { get { return _metaData ?? (_metaData = new MetaDataViewModel()); } set { _metaData = value; } }

    #region IsX

    public bool CanChangeValueType { get; set; }
    public bool CanUseNumberSequence { get; set; }
    public bool CanSetCommonOptions { get; set; }
    public bool CanSetMetaData { get; set; }

    #endregion

    #region Static Methods

    /// <summary>
    /// The entity's defaults are applied first, so the template's ConfigureUploadField can override
    /// them.
    /// </summary>
    public static UploadFieldProperties Create(UploadQueryTemplate template, Entity entity, EntityField entityField)
    {
      var uploadProperties = new UploadFieldProperties();

      InitializeDefaultProperties(entity, entityField, uploadProperties);

      template.ConfigureUploadField(uploadProperties);

      return uploadProperties;
    }

    private static void InitializeDefaultProperties(Entity entity, EntityField entityField, UploadFieldProperties uploadProperties)
    {
      // Without an entity or a field, the flags keep their false defaults.
      if (entity != null && entityField != null)
      {
        uploadProperties.IsMandatory = entityField.GetIsMandatory();
        uploadProperties.IsUnique = UploadEntity.IsUniqueField(entity, entityField);
      }
    }

    #endregion

  }
}
