/*
 * Builds a browsable tree of string nodes from any object graph through reflection, for display in
 * a bound tree view. CreateTree makes an expanded root with an empty Path and recurses through
 * BuildTree. For each value, BuildTree takes one branch: null, basic type, array, dictionary,
 * list, or other object, whose public instance properties and fields become children. Each child's
 * Path appends an accessor such as .Name, [3] or ["key"] to its parent's, so a node carries the
 * expression that reaches it from the root. The setters raise PropertyChanged only when the value
 * actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GameReaderCommon;
using PropertyChanged;

namespace SimHub.Plugins.UI
{
	public class TreeNode : INotifyPropertyChanged
    {
		private string _name;
		private string _value;
		private string _tooltip;
		private string _path;
		private bool _isExpanded;
		private string _type;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				// Ordinal comparison: assigning the same characters raises no notification, and
				// null equals null.
				if (string.Equals(this._name, value, StringComparison.Ordinal))
				{
					return;
				}
				this._name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		public string Value
		{
			get
			{
				return this._value;
			}
			set
			{
				if (string.Equals(this._value, value, StringComparison.Ordinal))
				{
					return;
				}
				this._value = value;
				OnPropertyChanged(nameof(Value));
			}
		}

		public string Tooltip
		{
			get
			{
				return this._tooltip;
			}
			// Private because only BuildTree sets it, to hold the full text of a string that was
			// cut at its first line break.
			private set
			{
				if (string.Equals(this._tooltip, value, StringComparison.Ordinal))
				{
					return;
				}
				this._tooltip = value;
				OnPropertyChanged(nameof(Tooltip));
			}
		}

		public string Path
		{
			get
			{
				return this._path;
			}
			set
			{
				if (string.Equals(this._path, value, StringComparison.Ordinal))
				{
					return;
				}
				this._path = value;
				OnPropertyChanged(nameof(Path));
			}
		}

		public bool IsExpanded
		{
			get
			{
				return this._isExpanded;
			}
			set
			{
				if (this._isExpanded == value)
				{
					return;
				}
				this._isExpanded = value;
				OnPropertyChanged(nameof(IsExpanded));
			}
		}

		public string Type
		{
			get
			{
				return this._type;
			}
			set
			{
				if (string.Equals(this._type, value, StringComparison.Ordinal))
				{
					return;
				}
				this._type = value;
				OnPropertyChanged(nameof(Type));
			}
		}

		public List<TreeNode> Children
		{
			get
			{
				return this._children;
			}
			set
			{
				// List does not override Equals, so this is reference equality: the same instance
				// raises nothing, while a different list with equal items still notifies.
				if (object.Equals(this._children, value))
				{
					return;
				}
				this._children = value;
				OnPropertyChanged(nameof(Children));
			}
		}

		public static TreeNode CreateTree(object obj)
		{
			// Path starts empty, so top-level paths begin directly with an accessor such as
			// ".Count" or "[0]".
			var node = new TreeNode { Path = "" };
			node.Name = "Root";
			node.IsExpanded = true;
			// obj must not be null, because GetType is called on it directly.
			TreeNode.BuildTree(obj.GetType(), obj, node);
			return node;
		}
        private static void BuildTree(Type type, object value, TreeNode node)
        {
            // Type displays the declared type passed in, while the branches below test the runtime
            // type whenever a value exists; a member declared object that holds a list shows
            // "Object" but is expanded as a list.
            node.Type = ((type != null) ? type.Name : null);
            type = (((value != null) ? value.GetType() : null) ?? type);

            if (value == null)
            {
                node.Value = "[null]";
                return;
            }

            if (ReflectionHelper.IsBasicType(type))
            {
                if (value == null)
                {
                    node.Value = "[null]";
                    return;
                }

                var stringValue = value as string;
                if (stringValue != null)
                {
                    // Multi-line strings show only their first line plus an ellipsis: "ab\r\ncd"
                    // shows as "ab ..." with the full text in the tooltip. Only \r\n counts as a
                    // break, so a bare \n stays inline.
                    if (stringValue.Contains("\r\n"))
                    {
                        node.Value = "\"" + stringValue.Substring(0, stringValue.IndexOf("\r\n")) + " ...\"";
                        node.Tooltip = stringValue;
                        return;
                    }
                    node.Value = "\"" + stringValue + "\"";
                    return;
                }

                node.Value = string.Format("{0}", value);
                return;
            }

            if (type.IsArray)
            {
                if (value == null)
                {
                    node.Value = "[null]";
                    return;
                }

                // The count child is added before the items, so for arrays it is always
                // Children[0].
                AddValueName(node, "length", ".length", ((Array)value).Length);

                node.Value = string.Format("Array[{0}]", (value as Array)?.Length);
                var i = 0;
                // Enumerating a multi-dimensional array flattens it in row-major order, so the
                // index is one running counter, not one per dimension.
                foreach (var item in (Array)value)
                {
                    var itemNode = new TreeNode();
                    itemNode.Name = string.Format("[{0}]", i);
                    itemNode.Path = node.Path + string.Format("[{0}]", i);
                    TreeNode.BuildTree(item?.GetType(), item, itemNode);
                    node.Children.Add(itemNode);
                    i++;
                }
            }
            else if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
            {
                var idict = (System.Collections.IDictionary)value;

                AddValueName(node, "Count", ".Count", idict.Count);

                // Only int, double and string keys produce children; entries with other key types
                // are counted in Count but not shown. String keys are quoted, as in ["lap"], and
                // numeric keys are not, as in [2].
                foreach (System.Collections.DictionaryEntry item in idict)
                {
                    if (item.Key is int)
                    {
                        var itemNode = new TreeNode();
                        itemNode.Name = string.Format("[{0}]", item.Key);
                        itemNode.Path = node.Path + string.Format("[{0}]", item.Key);
                        TreeNode.BuildTree(item.Value?.GetType(), item.Value, itemNode);
                        node.Children.Add(itemNode);
                    }
                    if (item.Key is double)
                    {
                        var itemDoubleNode = new TreeNode();
                        itemDoubleNode.Name = string.Format("[{0}]", item.Key);
                        itemDoubleNode.Path = node.Path + string.Format("[{0}]", item.Key);
                        TreeNode.BuildTree(item.Value?.GetType(), item.Value, itemDoubleNode);
                        node.Children.Add(itemDoubleNode);
                    }
                    if (item.Key is string)
                    {
                        var itemNode = new TreeNode();
                        itemNode.Name = string.Format("[\"{0}\"]", item.Key);
                        itemNode.Path = node.Path + string.Format("[\"{0}\"]", item.Key);
                        TreeNode.BuildTree(item.Value?.GetType(), item.Value, itemNode);
                        node.Children.Add(itemNode);
                    }

                }
            }
            else if (typeof(System.Collections.IList).IsAssignableFrom(type))
            {
                var ilist = (System.Collections.IList)value;

                var n = 0;
                AddValueName(node, "length", ".length", ilist.Count);

                foreach (var item in ilist)
                {
                    var itemNode = new TreeNode();
                    itemNode.Name = string.Format("[{0}]", n);
                    itemNode.Path = node.Path + string.Format("[{0}]", n);
                    TreeNode.BuildTree(item?.GetType(), item, itemNode);
                    node.Children.Add(itemNode);
                    n++;
                }
            }
            else
            {
                // Fallback for every other type: public instance properties and fields are merged
                // and sorted by name, so order does not depend on declaration order.
                var ps = new List<MemberInfo>();
                ps.AddRange(value.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public));
                ps.AddRange(value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public));

                foreach (var item in ps.OrderBy(i => i.Name).ToList())
                {
                    // Members marked RawIgnore or Obsolete are left out of the tree entirely.
                    if (item.GetCustomAttribute<RawIgnoreAttribute>() != null)
                    {
                        continue;
                    }
                    if (item.GetCustomAttribute<ObsoleteAttribute>() !=null)
                    {
                        continue;
                    }
                    var itemNode = new TreeNode();
                    itemNode.Name = item.Name;
                    // Dot access: a parent path "[0]" and a member named Name give "[0].Name".
                    itemNode.Path = node.Path + "." + item.Name;
                    TreeNode.BuildTree(ReflectionHelper.GetMemberType(item), ReflectionHelper.GetMemberValue(item, value), itemNode);
                    node.Children.Add(itemNode);
                }
            }
        }

		/// <summary>
		/// Adds a synthetic count child, named "length" for arrays and lists and "Count" for
		/// dictionaries. It is built through BuildTree, so it is formatted by the same rules as any
		/// other value.
		/// </summary>
		private static void AddValueName(TreeNode node, string name, string path, object tvalue)
		{
			var lengthNode = new TreeNode();
			lengthNode.Name = name;
			lengthNode.Path = node.Path + path;
			TreeNode.BuildTree(tvalue?.GetType(), tvalue, lengthNode);
			node.Children.Add(lengthNode);
		}

		/// <summary>
		/// Initialised here so BuildTree can add children to any newly created node without
		/// creating the list first.
		/// </summary>
		private List<TreeNode> _children = new List<TreeNode>();

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
