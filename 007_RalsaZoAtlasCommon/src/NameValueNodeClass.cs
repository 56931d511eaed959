/*
 * A tree node holding a name, a value, a type string and a selectable flag, with an ordered list
 * of child nodes of the same class. Children grow through AddChild or are swapped wholesale
 * through Children.
 */
using System;
using System.Collections.Generic;

namespace RalsaZo.Atlas.Common
{
    public class NameValueNodeClass
    {
        private List<NameValueNodeClass> _children = new List<NameValueNodeClass>();
        private string _name = string.Empty;
        private string _nodeType;
        private bool _selectable;

        private string _value = string.Empty;

        public NameValueNodeClass(string name, string value, string type, bool selectable)
        {
            Name = name;
            Value = value;
            IsSelectable = selectable;
            _nodeType = type;
        }

        public void AddChild(NameValueNodeClass child)
        {
            // Null children are skipped, so the list keeps only real nodes, in the order they were
            // added.
            if (child != null)
            {
                _children.Add(child);
            }
        }

        public string Type
        {
            get { return _nodeType; }
            set { _nodeType = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public String Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public bool IsSelectable
        {
            get { return _selectable; }
            set { _selectable = value; }
        }

        public List<NameValueNodeClass> Children
        {
            get { return _children; }
            // Setting this drops every child added before, and later AddChild calls append to the
            // new list.
            set { _children = value; }
        }
    }
}
