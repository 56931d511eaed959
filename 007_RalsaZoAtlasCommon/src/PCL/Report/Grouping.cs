/*
 * Provides a hand-built IGrouping that pairs a key with a sequence, and GroupItem, a tree of
 * grouped values with per-field totals. A GroupItem keeps its children in Items and its sums in
 * Total, keyed by field. ItemsTotal adds up one field across the children. GroupItemComparison is
 * a ready-made delegate for sorting GroupItem lists by Value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalsaZo.Atlas.Common.PCL.Report
{
    public class Grouping<TKey, TValue> : IGrouping<TKey, TValue>
    {
        /// <summary>
        /// The enumerator is taken once from items in the constructor, and every GetEnumerator call
        /// returns that same instance without resetting it.
        /// </summary>
        private readonly IEnumerator<TValue> _items;

        public Grouping(TKey key, IEnumerable<TValue> items)
        {
            _items = items.GetEnumerator();
            Key = key;
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            return _items;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public TKey Key { get; private set; }
    }

    public class GroupItem
    {
        public GroupItem(object value)
        {
            _value = value;            
        }


        private string _label;
        
        private object _value;
        public object Value
        {
            get { return _value; }
        }

        private List<GroupItem> _items;
        public List<GroupItem> Items
        {
            get { return _items; }
            set { _items= value; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        private Dictionary<string, double> _total;
        public Dictionary<string, double> Total
        {
            get { return _total; }
            set { _total = value; }
        }

        /// <summary>
        /// Items must be set, and every child's Total must contain fieldKey. An empty Items list
        /// gives 0.0; children with 2.5 and 4 under one key give 6.5.
        /// </summary>
        public double ItemsTotal(string fieldKey)
        {
            double result = 0.0;
            foreach (var item in this._items)
            {
                result += item.Total[fieldKey];
            }
            return result;
        }
        
        /// <summary>
        /// A null y.Value gives 1, even when x.Value is also null. A null x.Value against a
        /// non-null y gives -1. Otherwise y is cast to x's runtime type, matched by its full type
        /// name. Types other than the five listed leave the result at -1.
        /// </summary>
        private static int GroupItemCompare(GroupItem x, GroupItem y)
        {
            int result = -1;
            if (y.Value == null)
            {
                result = 1;
            }
            else
            {
                if (x.Value != null)
                {
                    switch (x.Value.GetType().ToString())
                    {
                        case ("System.String"):
                            result = ((String)x.Value).CompareTo((String)y.Value);
                            break;
                        case ("System.DateTime"):
                            result = ((DateTime)x.Value).CompareTo((DateTime)y.Value);
                            break;
                        case ("System.Double"):
                            result = ((Double)x.Value).CompareTo((Double)y.Value);
                            break;
                        case ("System.Int64"):
                            result = ((Int64)x.Value).CompareTo((Int64)y.Value);
                            break;
                        case ("System.Int32"):
                            result = ((Int32)x.Value).CompareTo((Int32)y.Value);
                            break;
                    }
                }
            }
            return result;
        }
        public static Comparison<GroupItem> GroupItemComparison = GroupItemCompare;

    }
}
