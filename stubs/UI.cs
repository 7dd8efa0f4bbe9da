// Stand-in for the host's user-interface library (DRAVEVIO.Robotics.RobotStudio.UI): view-model
// base, the tree model and its WPF tree view, tree images and natural sort order.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void Notify(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	public static class UIServices
	{
		/// <summary>Compares strings with their digit runs as numbers: "a2" before "a10".</summary>
		public static readonly IComparer<string> NaturalOrderSorter = Comparer<string>.Create((a, b) =>
		{
			Func<string, string> key = s => Regex.Replace(s ?? "", @"\d+", m => m.Value.PadLeft(20, '0'));
			return string.Compare(key(a), key(b), StringComparison.CurrentCultureIgnoreCase);
		});
	}

	/// <summary>The images of tree nodes, by key; no image files exist, so nodes have none.</summary>
	public static class TreeImageHelper
	{
		public static ImageSource GetImage(string key) { return null; }
	}

	/// <summary>The content of a tree view: children, text, images and selection of nodes.</summary>
	public abstract class TreeModel
	{
		internal event Action<object> NodeInvalidated;
		internal event Action<object> ChildrenInvalidated;

		protected internal abstract IEnumerable<object> GetNodeChildren(object obj);
		protected internal abstract string GetNodeText(object obj);
		protected internal virtual Brush GetNodeTextBrush(object obj) { return Brushes.Black; }
		protected internal virtual ImageSource GetNodeImage(object obj) { return null; }
		protected internal virtual object GetNodeParent(object obj) { return null; }
		protected internal virtual string GetNodeToolTip(object obj) { return null; }
		protected internal virtual bool HasNodeChildren(object obj) { return GetNodeChildren(obj).Any(); }
		protected internal abstract void SetNodeSelected(object obj, bool selected);
		protected internal abstract void ClearSelection();
		public abstract IEnumerable<object> GetSelectedObjects();
		protected internal abstract bool IsNodeSelected(object obj);
		protected internal virtual void ContextMenu(int x, int y) { }

		protected void InvalidateNode(object obj) { NodeInvalidated?.Invoke(obj); }
		protected void InvalidateNodeChildren(object obj) { ChildrenInvalidated?.Invoke(obj); }
	}

	/// <summary>A WPF tree view showing a tree model; children are made when a node is expanded.</summary>
	public class WpfTreeView : TreeView
	{
		TreeModel _model;

		public TreeModel TreeModel
		{
			get { return _model; }
			set
			{
				_model = value;
				_model.NodeInvalidated += obj => Refresh(Find(Items, obj));
				_model.ChildrenInvalidated += obj => Fill(obj == null ? Items : Find(Items, obj)?.Items, obj);
				Fill(Items, null);
			}
		}

		protected override void OnSelectedItemChanged(System.Windows.RoutedPropertyChangedEventArgs<object> e)
		{
			base.OnSelectedItemChanged(e);
			_model.ClearSelection();
			var item = e.NewValue as TreeViewItem;
			if (item != null)
				_model.SetNodeSelected(item.Tag, true);
		}

		protected override void OnMouseRightButtonUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonUp(e);
			var p = PointToScreen(e.GetPosition(this));
			_model.ContextMenu((int)p.X, (int)p.Y);
		}

		void Fill(ItemCollection items, object parent)
		{
			if (items == null)
				return;
			items.Clear();
			foreach (var child in _model.GetNodeChildren(parent))
			{
				var item = new TreeViewItem { Tag = child };
				Refresh(item);
				if (_model.HasNodeChildren(child))
				{
					item.Items.Add("...");
					item.Expanded += (s, e) => { if (item.Items.Count == 1 && item.Items[0] is string) Fill(item.Items, child); };
				}
				items.Add(item);
			}
		}

		void Refresh(TreeViewItem item)
		{
			if (item == null)
				return;
			item.Header = _model.GetNodeText(item.Tag);
			item.Foreground = _model.GetNodeTextBrush(item.Tag);
			item.ToolTip = _model.GetNodeToolTip(item.Tag);
		}

		static TreeViewItem Find(ItemCollection items, object obj)
		{
			foreach (var item in items.OfType<TreeViewItem>())
			{
				if (Equals(item.Tag, obj))
					return item;
				var found = Find(item.Items, obj);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
